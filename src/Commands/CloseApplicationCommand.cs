/*
 * Command that shuts down the running WPF application; its parameter is ignored.
 */
using System.Windows;

namespace ObtaTro.Commands
{
  public sealed class CloseApplicationCommand : CommandBase
  {
    public override void Execute(object? paramter)
    {
      Application.Current.Shutdown();
    }
  }
}
