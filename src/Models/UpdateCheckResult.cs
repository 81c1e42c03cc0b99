/*
 * Check outcome; by default it cannot run and carries neither an error code nor a success code.
 */
namespace ObtaTro.Models
{
  public class UpdateCheckResult
  {
    public bool CanRun = false;
    public ErrorCode? ErrorCode = null;
    public SuccessCode? SuccessCode = null;
  }
}
