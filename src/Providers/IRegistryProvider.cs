/*
 * Returns the RegistryKey for a KeyType, either the application key or the uninstall key.
 */
using Microsoft.Win32;

namespace ObtaTro.Providers
{
  public interface IRegistryProvider
  {
    RegistryKey Get(KeyType type);
  }
}
