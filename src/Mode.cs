/*
 * Run mode read from user settings: normal, offline or download only.
 */
namespace ObtaTro
{
  public enum Mode
  {
    Normal,
    Offline,
    Download
  }
}
