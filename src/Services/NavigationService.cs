/*
 * Switches the current view model by resolving it from the dependency injection container and
 * announcing the change through OnViewChange.
 */
using ObtaTro.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace ObtaTro.Services;

public sealed class NavigationService : INavigationService
{
    private readonly IServiceProvider _serviceProvider;

    public INavigateableViewModel Current { get; private set; }

    public NavigationService(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public event Action<INavigateableViewModel> OnViewChange;

    public void Navigate<T>() where T : INavigateableViewModel
    {
        // Current is set before the event is raised, so handlers that read Current see the new
        // view model.
        Current = _serviceProvider.GetService<T>();
        OnViewChange?.Invoke(Current);
    }

    public void Navigate<T, TData>(TData data) where T : INavigateableViewModelWithData<TData>
    {
        var dataViewModel = _serviceProvider.GetService<T>();
        // Data is handed over before the view model becomes current and the event fires, so
        // subscribers never see it without its data.
        dataViewModel.SetData(data);
        Current = dataViewModel;
        OnViewChange?.Invoke(Current);
    }
}
