/*
 * Holds the literal placeholder token {ModulePath} shared by manifest-related code.
 */
namespace ObtaTro.Models
{
  public static class ManifestConstants
  {
    public const string ModulePathWildcard = "{ModulePath}";
  }
}
