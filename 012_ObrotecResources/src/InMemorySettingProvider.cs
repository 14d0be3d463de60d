/*
 * Keeps settings in a thread-safe dictionary that starts empty and lives only as long as the
 * instance, so tests can use an ISettingProvider without touching disk. Instances come only from
 * Create, because the constructor is private, and each call returns a separate store. Every
 * operation rejects null or whitespace keys with ArgumentException before touching the dictionary.
 */
using System.Collections.Concurrent;
using Obrotec.Logging;
using Microsoft.Extensions.Logging;

namespace Obrotec.Resources;

/// <summary>
/// Rudimentary implementation of ISettingProvider for test purposes.
/// </summary>
public class InMemorySettingProvider : ISettingProvider
{
    private readonly ConcurrentDictionary<string, string> _settings;

    public string Description => nameof(InMemorySettingProvider);

    private InMemorySettingProvider()
    {
        _settings = [];
    }

    public static ISettingProvider Create()
    {
        return new InMemorySettingProvider();
    }

    public string? GetString(string key)
    {
        InputValidation.ThrowIfNullOrWhiteSpace(key, nameof(key));

        return !_settings.TryGetValue(key, out var value)
            ? null
            : value;
    }

    public void SetString(string key, string value)
    {
        InputValidation.ThrowIfNullOrWhiteSpace(key, nameof(key));

        // AddOrUpdate returns the value now stored, which here is the caller's value whether the
        // key was new or replaced.
        var result = _settings.AddOrUpdate(key, value, (k, v) => value);

        var logger = LogFactory.CreateLogger<InMemorySettingProvider>();
        logger.LogDebug("Wrote setting {SettingKey}, value: '{SettingValue}'.", key, result);
    }

    public bool Remove(string key)
    {
        InputValidation.ThrowIfNullOrWhiteSpace(key, nameof(key));

        var removed = _settings.TryRemove(key, out var _);

        var logger = LogFactory.CreateLogger<InMemorySettingProvider>();
        logger.LogDebug("Removing setting {SettingKey}, result: '{Removed}'.", key, removed);

        return removed;
    }
}
