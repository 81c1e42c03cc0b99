/*
 * Registry names used to find installed applications: value names read from uninstall entries,
 * plus the application key path with its version and date value names and one subkey name per
 * application type. The path goes through WOW6432Node, the 32-bit registry view on 64-bit Windows.
 */
namespace ObtaTro.Constants
{
  public static class RegistryKeyConstants
  {
    public static class Uninstall
    {
      public static string DisplayName { get => "DisplayName"; }
      public static string DisplayVersion { get => "DisplayVersion"; }
      public static string InstallDate { get => "InstallDate"; }
    }

    public static class App
    {
      public static string KeyPath { get => @"SOFTWARE\WOW6432Node\Dialog DorriVo AG\GarsalixWin New Generation"; }
      public static string Version { get => "Version"; }
      public static string Date { get => "Date"; }

      public static string BoSubKeyName { get => "BO"; }
      public static string ClientSubKeyName { get => "Client"; }
      public static string ServerSubKeyName { get => "Server"; }
      public static string TerminalServerSubKeyName { get => "TermSrv"; }
    }
  }
}
