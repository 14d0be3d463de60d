namespace Obrotec.Resources;

/// <summary>
/// Provides basic ways of getting/setting settings
/// </summary>
public interface ISettingProvider
{
    /// <summary>
    /// A readable label for logs; it names the backing store, for example the file path.
    /// </summary>
    string Description { get; }

    /// <summary>
    /// Reads the value of the specified key.
    /// </summary>
    /// <returns>'null' if string does not exist.</returns>
    string? GetString(string key);

    /// <summary>
    /// Sets the specified string setting value.
    /// </summary>
    void SetString(string key, string value);

    /// <summary>
    /// Removes a setting named 'key'
    /// </summary>
    /// <returns>'true' if setting was removed, otherwise false.</returns>
    bool Remove(string key);
}
