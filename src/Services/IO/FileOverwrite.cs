/*
 * Chooses whether copying overwrites every existing destination file or only older ones.
 */
namespace ObtaTro.Services.IO
{
  public enum FileOverwrite
  {
    Force,
    OnlyWhenExistingOlder
  }
}
