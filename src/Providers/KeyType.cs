/*
 * Selects which key IRegistryProvider.Get returns: the application key or the uninstall key.
 */
namespace ObtaTro.Providers
{
  public enum KeyType
  {
    GarsalixWin,
    Uninstall
  }
}
