/*
 * Checks before an update, where a null result means nothing blocks it.
 */
namespace ObtaTro.Services.Updater
{
  public interface IUpdateCheckerService
  {
    Task<CheckResult?> CheckAsync();
  }
}
