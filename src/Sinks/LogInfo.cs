/*
 * Immutable carrier for one rendered log message passed to observers.
 */
namespace ObtaTro.Sinks
{
  public sealed record LogInfo(string Message);
}
