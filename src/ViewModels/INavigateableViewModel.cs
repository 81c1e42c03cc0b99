/*
 * Marker interface for navigable view models, plus a generic variant that receives typed data.
 */
namespace ObtaTro.ViewModels
{
    public interface INavigateableViewModel
    {
    }

    public interface INavigateableViewModelWithData<TData> : INavigateableViewModel
    {
        void SetData(TData data);
    }
}
