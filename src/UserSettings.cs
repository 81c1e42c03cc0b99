/*
 * User update settings as a JSON-serializable object. The attributes fix the camelCase property
 * names used when reading and writing it.
 */
using System.Text.Json.Serialization;

namespace ObtaTro;

public sealed class UserSettings
{
    [JsonPropertyName("mode")]
    public Mode Mode { get; set; }
    [JsonPropertyName("offlinePath")]
    public string? OfflinePath { get; set; }
    [JsonPropertyName("downloadPath")]
    public string? DownloadPath { get; set; }
    [JsonPropertyName("serverInstallPath")]
    public string? ServerInstallPath { get; set; }
    [JsonPropertyName("boInstallPath")]
    public string? BoInstallPath { get; set; }
    /// <summary>
    /// This is the only non-nullable path; its initializer supplies the value when the JSON omits
    /// the key.
    /// </summary>
    [JsonPropertyName("componentsPath")]
    public string ComponentsPath { get; set; } = @"C:\Windows\GarsalixWin";
}
