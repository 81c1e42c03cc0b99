/*
 * Locations of the updater's data under the roaming application-data folder, including a logs
 * folder and a settings.json file; each path is rebuilt from the environment on every read.
 */
namespace ObtaTro.Constants
{
  public static class PathConstants
  {
    public static string AppData { get => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData); }
    public static string AppDataFolderName { get => "GarsalixWinNG Updater"; }
    public static string AppDataFolderPath { get => Path.Combine(AppData, AppDataFolderName); }
    public static string LogsFolderPath { get => Path.Combine(AppDataFolderPath, "logs"); }
    public static string SettingsFilePath { get => Path.Combine(AppDataFolderPath, "settings.json"); }
  }
}
