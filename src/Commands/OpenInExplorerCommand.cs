/*
 * Opens a folder in Windows Explorer when the parameter is a non-empty string naming an existing
 * directory; otherwise it does nothing.
 */
using System.Diagnostics;
using System.IO;

namespace ObtaTro.Commands
{
  public sealed class OpenInExplorerCommand : CommandBase
  {
    public override void Execute(object? path)
    {
      if (path is not string)
      {
        return;
      }

      if (string.IsNullOrEmpty(path as string))
      {
        return;
      }

      if (Directory.Exists(path as string) is false)
      {
        return;
      }

      // The quotes keep a path containing spaces as one argument.
      Process.Start("explorer.exe", "\"" + (path as string) + "\"");
    }
  }
}
