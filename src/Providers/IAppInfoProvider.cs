/*
 * Supplies the installed applications; the update checker treats an empty collection as nothing
 * installed.
 */
namespace ObtaTro.Providers
{
  public interface IAppInfoProvider
  {
    IReadOnlyCollection<Models.AppInfo> Installed { get; }
  }
}
