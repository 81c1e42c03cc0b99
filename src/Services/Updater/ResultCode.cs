/*
 * Outcomes of the pre-update check that stop an update from running.
 */
namespace ObtaTro.Services.Updater
{
  public enum ResultCode
  {
    NotInstalled,
    UrlNotReachable,
    IsUpToDate,
    PathDoesNotExist
  }
}
