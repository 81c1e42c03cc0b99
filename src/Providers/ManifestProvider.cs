/*
 * Loads the update manifest either from a local folder or over HTTP, depending on the mode in the
 * user settings. Both paths deserialize the same JSON file name into an UpdateManifest.
 */
using ObtaTro.Models;
using ObtaTro.Services;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace ObtaTro.Providers;

public sealed class ManifestProvider : IManifestProvider
{
    private const string MANIFEST_FILE_NAME = "update-manifest.json";
    /// <summary>
    /// The leading slash makes the path resolve from the server root of the download service's base
    /// address, discarding any path part of that address.
    /// </summary>
    private const string MANIFEST_URL_PATH = $"/gemowinng/{MANIFEST_FILE_NAME}";

    private readonly IDownloadService _downloadService;
    private readonly ISettingsService _settingsService;

    public ManifestProvider(IDownloadService downloadService, ISettingsService settingsService)
    {
        _downloadService = downloadService;
        _settingsService = settingsService;
    }

    /// <summary>
    /// Offline mode reads from disk and can return null when the file is missing. Callers such as
    /// ClientService check for null and stop.
    /// </summary>
    public async Task<UpdateManifest> GetAsync()
    {
        if(_settingsService.UserSettings.Mode == Mode.Offline)
        {
            return GetFromOfflinePath();
        }
        return await GetFromUrlAsync();
    }

    private async Task<UpdateManifest> GetFromUrlAsync()
    {
        var json = await _downloadService.GetStringAsync(MANIFEST_URL_PATH);
        // Deserialize returns null for a JSON body of "null". A download failure surfaces as an
        // exception from the download service.
        return JsonSerializer.Deserialize<UpdateManifest>(json);
    }

    private UpdateManifest GetFromOfflinePath()
    {
        var path = _settingsService.UserSettings.OfflinePath;
        var filePath = Path.Combine(path, MANIFEST_FILE_NAME);
        if (!File.Exists(filePath))
        {
            // A missing file is reported as null, not as an exception.
            return null;
        }
        var json = File.ReadAllText(filePath);
        return JsonSerializer.Deserialize<UpdateManifest>(json);
    }
}
