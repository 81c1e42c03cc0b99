/*
 * Read-only description of one installed application: its type, version, install folder and the
 * paths of its application and uninstall registry keys.
 */
namespace ObtaTro.Models
{
  public class AppInfo(AppType type, string version, string appPath, string registryKeyPath, string uninstallKeyPath)
  {
    public AppType Type { get; } = type;
    public string Version { get;  } = version;
    public string ApplicationPath { get; } = appPath;
    public string RegistryKeyPath { get; } = registryKeyPath;

    public string UninstallKeyPath { get; } = uninstallKeyPath;
  }
}
