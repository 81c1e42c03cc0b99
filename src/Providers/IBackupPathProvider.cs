/*
 * Maps an application type to a backup path, which may be null.
 */
namespace ObtaTro.Providers
{
  public interface IBackupPathProvider
  {
    string? GetPath(Models.AppType appType);
  }
}
