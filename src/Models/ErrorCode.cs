/*
 * Reasons a check can fail: credentials, unreachable URL, empty download or offline path.
 */
namespace ObtaTro.Models
{
  public enum ErrorCode
  {
    DatabaseCredentialsInvalid,
    UrlNotReachable,
    DownloadPathEmpty,
    OfflinePathEmpty
  }
}
