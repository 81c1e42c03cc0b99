/*
 * Holds the user settings and declares Save and Load to persist and restore them.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ObtaTro.Services
{
  public interface ISettingsService
  {
    UserSettings? UserSettings { get; set; }

    void Save();
    void Load();
  }
}
