/*
 * Supplies the update manifest asynchronously; the update checker uses it to compare versions.
 */
namespace ObtaTro.Providers
{
  public interface IManifestProvider
  {
    Task<Models.UpdateManifest> GetAsync();
  }
}
