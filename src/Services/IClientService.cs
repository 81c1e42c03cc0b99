/*
 * Asynchronous client operations: register components, unregister them, and roll back.
 */
namespace ObtaTro.Services
{
  public interface IClientService
  {
    Task RegisterComponentsAsync();
    Task UnregisterComponentsAsync();
    Task RollbackAsync();
  }
}
