/*
 * Outcomes that end a run without error: already up to date, or not installed.
 */
namespace ObtaTro.Models
{
  public enum SuccessCode
  {
    AlreadyUpToDate,
    GarsalixWinNGNotInstalled
  }
}
