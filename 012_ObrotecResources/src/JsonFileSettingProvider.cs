/*
 * Stores string settings in a JSON object file and keeps a full in-memory copy, which reads use
 * without locking. GetInstanceForFile hands out one shared provider per absolute path from a
 * static cache, and a provider loads the file when it is constructed. Writes take the instance
 * lock, build a modified copy of the dictionary, serialize it over the whole file and then swap
 * the copy in, so readers see either the old or the new complete map. Write errors are logged
 * rather than thrown.
 */
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Obrotec.Logging;
using Microsoft.Extensions.Logging;

namespace Obrotec.Resources;

/// <summary>
/// Implementation of ISettingProvider storing settings in a Json file.
/// </summary>
public class JsonFileSettingProvider : ISettingProvider
{
    private readonly string _settingsPath;
    /// <summary>
    /// Volatile because GetString reads it without the lock; it is never mutated in place, only
    /// replaced by a fresh dictionary.
    /// </summary>
    private volatile Dictionary<string, string> _settings;

    public string Description => $"{nameof(JsonFileSettingProvider)}(path='{_settingsPath}')";

    private readonly Lock _writeLock = new();

    /// <summary>
    /// Keyed by full path, so different relative spellings of one file map to the same provider and
    /// share its lock.
    /// </summary>
    private static readonly ConcurrentDictionary<string, ISettingProvider> Providers = [];

    private JsonFileSettingProvider(string fullPath)
    {
        _settingsPath = fullPath;
        _settings = [];
        LoadSettings();
    }

    public static ISettingProvider GetInstanceForFile(string path)
    {
        var fullPath = InputValidation.ThrowIfFileDoesNotExist(path, nameof(path));

        return Providers.GetOrAdd(fullPath, new JsonFileSettingProvider(fullPath));
    }

    private void LoadSettings()
    {
        using (_writeLock.EnterScope())
        {
            // Read errors such as a missing or locked file escape as their own exception types;
            // only deserialization failures are wrapped below.
            var data = File.ReadAllText(_settingsPath);

            try
            {
                // A file holding the JSON literal null deserializes to null and is reported as
                // InvalidDataException.
                _settings = JsonSerializer.Deserialize(data, ResourcesJsonContext.Default.DictionaryStringString) ??
                            throw new InvalidDataException($"Deserialization returned null for '{_settingsPath}'.");
            }
            catch (Exception ex) when (ex is not InvalidDataException)
            {
                throw new InvalidDataException($"Failed to deserialize settings from '{_settingsPath}'.", ex);
            }
        }
    }

    public string? GetString(string key)
    {
        InputValidation.ThrowIfNullOrWhiteSpace(key, nameof(key));

        return !_settings.TryGetValue(key, out var value) ? null : value;
    }

    public void SetString(string key, string value)
    {
        InputValidation.ThrowIfNullOrWhiteSpace(key, nameof(key));
        var logger = LogFactory.CreateLogger<JsonFileSettingProvider>();

        try
        {
            using (_writeLock.EnterScope())
            {
                // Copying leaves the live dictionary untouched if serialization or the disk write
                // throws.
                var updatedSettings = new Dictionary<string, string>(_settings) { [key] = value };
                var contents = JsonSerializer.Serialize(updatedSettings, ResourcesJsonContext.Default.DictionaryStringString);
                File.WriteAllText(_settingsPath, contents, Encoding.UTF8);

                // Only update state after the disk write succeeds
                _settings = updatedSettings;
                logger.LogDebug("Wrote setting {SettingKey}, value: '{SettingValue}'.", key, value);
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error when writing setting {SettingKey} to '{SettingsPath}'.", key, _settingsPath);
        }
    }

    public bool Remove(string key)
    {
        InputValidation.ThrowIfNullOrWhiteSpace(key, nameof(key));
        var logger = LogFactory.CreateLogger<JsonFileSettingProvider>();

        bool removed;

        try
        {
            using (_writeLock.EnterScope())
            {
                var updatedSettings = new Dictionary<string, string>(_settings);
                // The file is rewritten even when the key was absent and nothing changed.
                removed = updatedSettings.Remove(key);

                var contents = JsonSerializer.Serialize(updatedSettings, ResourcesJsonContext.Default.DictionaryStringString);
                File.WriteAllText(_settingsPath, contents, Encoding.UTF8);

                // Only update state after the disk write succeeds
                _settings = updatedSettings;
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error when removing setting {SettingKey} from '{SettingsPath}'.", key, _settingsPath);
            // A failed write reports false, the same result as a missing key, so the caller cannot
            // tell the two apart.
            return false;
        }

        logger.LogDebug("Removing setting {SettingKey}, result: '{Removed}'.", key, removed);
        return removed;
    }
}

[JsonSerializable(typeof(Dictionary<string, string>))]
[JsonSourceGenerationOptions(WriteIndented = true,
    AllowTrailingCommas = true,
    PropertyNameCaseInsensitive = true)]
internal sealed partial class ResourcesJsonContext : JsonSerializerContext;
