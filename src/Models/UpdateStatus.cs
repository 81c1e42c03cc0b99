/*
 * Snapshot of update progress: text, a progress number, any exception, and running, complete and
 * error flags.
 */
namespace ObtaTro.Models
{
  public class UpdateStatus
  {
    public string? Text { get; set; }
    public int Progress { get; set; }
    public Exception? Exception { get; set; }
    public bool IsRunning { get; set; }
    public bool IsComplete { get; set; }
    public bool IsError { get; set; }
  }
}
