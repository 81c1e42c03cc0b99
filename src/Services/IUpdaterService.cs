/*
 * Runs an update, reports progress through a handler, and exposes the current status.
 */
using ObtaTro.Models;

namespace ObtaTro.Services
{
  public interface IUpdaterService
  {
    Task Run(IProgress<UpdateStatus> progressHandler);
    UpdateStatus GetStatus();
  }
}
