/*
 * Keeps the user settings in memory and reads and writes them as indented JSON at a fixed file
 * path. The settings are loaded once in the constructor. Other services change UserSettings
 * directly and call Save to persist it.
 */
using ObtaTro.Constants;
using ObtaTro.Utils;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Text.Json;

namespace ObtaTro.Services;

public sealed class SettingsService : ISettingsService
{
    private readonly string _filePath;
    private readonly JsonSerializerOptions _serializerOptions;
    private readonly ILogger<SettingsService> _logger;

    public UserSettings UserSettings { get; set; }

    public SettingsService(ILogger<SettingsService> logger)
    {
        _logger = logger;
        _filePath = PathConstants.SettingsFilePath;
        _serializerOptions = new JsonSerializerOptions { WriteIndented = true };
        // With this converter, Save writes null string properties as "" instead of JSON null.
        _serializerOptions.Converters.Add(new NullEmptyStringConverter());
        Load();
    }

    /// <summary>
    /// Never throws for a missing or unreadable file: either case leaves default settings in
    /// memory. Defaults are not written to disk until Save is called.
    /// </summary>
    public void Load()
    {
        _logger.LogInformation("Loading user settings");
        var folder = Path.GetDirectoryName(_filePath);
        // Creates the settings folder up front, so a later Save can write the file without a
        // missing-directory error.
        Directory.CreateDirectory(folder);
        if (!File.Exists(_filePath))
        {
            _logger.LogInformation("User settings does not exist. Creating new one.");
            UserSettings = new UserSettings();
            return;
        }
        try
        {
            var json = File.ReadAllText(_filePath);
            UserSettings = JsonSerializer.Deserialize<UserSettings>(json);
        }
        catch (Exception e)
        {
            _logger.LogWarning(e, "Could not read user settings");
            UserSettings = new UserSettings();
        }
    }

    public void Save()
    {
        _logger.LogInformation("Saving user settings");
        var json = JsonSerializer.Serialize(UserSettings, _serializerOptions);
        // Overwrites the whole file with the current in-memory settings. Concurrent changes made
        // by another process are lost.
        File.WriteAllText(_filePath, json);
    }
}
