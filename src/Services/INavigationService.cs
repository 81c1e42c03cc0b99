/*
 * Navigation contract that moves to a view model type, optionally passing data. It exposes the
 * current view model and announces changes through OnViewChange.
 */
namespace ObtaTro.Services
{
  public interface INavigationService
  {
    void Navigate<T>() where T : ViewModels.INavigateableViewModel;
    void Navigate<T, TData>(TData data) where T : ViewModels.INavigateableViewModelWithData<TData>;

    event Action<ViewModels.INavigateableViewModel>? OnViewChange;

    ViewModels.INavigateableViewModel Current { get; }
  }
}
