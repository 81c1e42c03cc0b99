/*
 * Mutable description of one installed application that holds RegistryKey objects rather than key
 * path strings.
 */
using Microsoft.Win32;

namespace ObtaTro.Models
{
  public class GarsalixWinAppInfo
  {
    public GarsalixWinAppType Type { get; set; }
    public string? Version { get; set; }
    public string? ApplicationPath { get; set; }
    public RegistryKey? AppRegKey { get; set; }
    public RegistryKey? UninstallRegKey { get; set; }
  }
}
