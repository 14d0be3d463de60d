/*
 * Gives typed access to string settings held by a replaceable ISettingProvider. Every value is
 * stored as text: integers go through SetLong in the invariant culture, int, ushort and TimeSpan
 * (as whole milliseconds) ride on the long path, and booleans are written as true or false.
 * Getters that find a key missing store a value for it, usually the default, so the backing store
 * fills itself on first read; unparsable text yields the default without being overwritten.
 * SetString logs and swallows provider write errors.
 */
using System.Globalization;
using System.Net;
using System.Net.NetworkInformation;
using Obrotec.Logging;
using Microsoft.Extensions.Logging;

namespace Obrotec.Resources;

public interface ISettings
{
    string GetProviderDescription();
    void SetProvider(ISettingProvider provider);

    bool Remove(string key);

    string GetString(string key, string defaultValue = "");
    long GetLong(string key, long defaultValue = 0);
    int GetInt(string key, int defaultValue = 0);
    ushort GetUInt16(string key, ushort defaultValue = 0);
    bool GetBool(string key, bool defaultValue = false);
    TimeSpan GetTimeSpan(string key, long defaultValue = 0);
    IPAddress GetIPAddress(string key, IPAddress? defaultValue = null);
    PhysicalAddress GetMacAddress(string key, PhysicalAddress? defaultValue = null);

    void SetString(string key, string value);
    void SetLong(string key, long value);
    void SetInt(string key, int value);
    void SetUInt16(string key, ushort value);
    void SetBool(string key, bool value);
    void SetTimeSpan(string key, TimeSpan value);
    void SetIPAddress(string key, IPAddress value);
    void SetMacAddress(string key, PhysicalAddress value);
}

public class Settings : ISettings
{
    /// <summary>
    /// Not readonly: SetProvider swaps it, and later calls go to the new provider with no data
    /// copied across.
    /// </summary>
    private ISettingProvider _provider;

    private Settings(ISettingProvider provider)
    {
        // A null provider fails here, so _provider is never null afterwards, and SetProvider keeps
        // that true.
        _provider = provider ?? throw new ArgumentNullException(nameof(provider));
    }

    public static ISettings Create(ISettingProvider provider)
    {
        return new Settings(provider);
    }

    public string GetProviderDescription()
    {
        return _provider.Description;
    }

    public void SetProvider(ISettingProvider provider)
    {
        InputValidation.ThrowIfNull(provider, nameof(provider));

        var current = _provider.GetType().Name;
        var newType = provider.GetType().Name;

        // Only a change of provider type is logged; swapping one JsonFileSettingProvider for
        // another on a different file stays silent.
        if (newType != current)
        {
            var logger = LogFactory.CreateLogger<Settings>();
            logger.LogDebug("Replacing {CurrentProviderName} with {NewProviderName}.", current, newType);
        }

        _provider = provider;
    }

    public bool Remove(string key)
    {
        InputValidation.ThrowIfNullOrWhiteSpace(key, nameof(key));

        return _provider.Remove(key);
    }

    public string GetString(string key, string defaultValue = "")
    {
        InputValidation.ThrowIfNullOrWhiteSpace(key, nameof(key));
        InputValidation.ThrowIfNull(defaultValue, nameof(defaultValue));

        var value = _provider.GetString(key);
        // Writing the default back means a first read of 'timeout' with default '5' leaves '5' in
        // the store, and later reads return it even if the caller passes a different default.
        if (value == null)
        {
            var logger = LogFactory.CreateLogger<Settings>();
            logger.LogInformation("Setting default for {SettingsKey}, value: '{DefaultValue}'.", key, defaultValue);
            SetString(key, defaultValue);
        }

        return value ?? defaultValue;
    }

    public long GetLong(string key, long defaultValue)
    {
        InputValidation.ThrowIfNullOrWhiteSpace(key, nameof(key));

        var value = _provider.GetString(key);
        if (value == null)
        {
            var logger = LogFactory.CreateLogger<Settings>();
            logger.LogInformation("Setting default for {SettingsKey}, value: '{DefaultValue}'.", key, defaultValue);
            SetLong(key, defaultValue);
        }
        else
        {
            // A stored value that fails to parse, for example 'abc', is logged and the default
            // returned, but the text stays in the store.
            if (long.TryParse(value, out var result))
            {
                return result;
            }

            var logger = LogFactory.CreateLogger<Settings>();
            logger.LogWarning("Failed to parse app settings key '{SettingsKey}' value '{Value}', using default value {DefaultValue} instead.", key, value, defaultValue);
        }

        return defaultValue;
    }

    public int GetInt(string key, int defaultValue)
    {
        var result = GetLong(key, defaultValue);

        try
        {
            // checked makes a long outside the int range, such as 3000000000, throw
            // OverflowException, so the default is used instead of a wrapped value.
            return checked((int)result);
        }
        catch
        {
            var logger = LogFactory.CreateLogger<Settings>();
            logger.LogWarning("Failed to cast app settings key '{SettingsKey}' value '{Value}' to int, using default value '{DefaultValue} instead'.", key, result, defaultValue);
            return defaultValue;
        }
    }

    public ushort GetUInt16(string key, ushort defaultValue = 0)
    {
        var result = GetLong(key, defaultValue);

        try
        {
            // Same range check for 0 to 65535: a stored -1 or 70000 falls back to the default.
            return checked((ushort)result);
        }
        catch
        {
            var logger = LogFactory.CreateLogger<Settings>();
            logger.LogWarning("Failed to cast app settings key '{SettingsKey}' value '{Value}' to UInt16, using default value '{DefaultValue} instead'.", key, result, defaultValue);
            return defaultValue;
        }
    }

    public bool GetBool(string key, bool defaultValue)
    {
        string defaultString = defaultValue ? "true" : "false";
        // A missing key is stored as 'true' or 'false'; bool.TryParse ignores letter case, so a
        // hand-written 'TRUE' also reads as true.
        var result = GetString(key, defaultString);
        if (bool.TryParse(result, out var valueResult))
        {
            return valueResult;
        }

        var logger = LogFactory.CreateLogger<Settings>();
        logger.LogWarning("Failed to parse app settings key '{SettingsKey}' value '{Value}', using default value '{DefaultValue}' instead.", key, result, defaultString);
        return defaultValue;
    }

    public TimeSpan GetTimeSpan(string key, long defaultValue)
    {
        // Both the stored number and defaultValue are milliseconds: '1500' gives 1.5 seconds.
        long ms = GetLong(key, defaultValue);

        return TimeSpan.FromMilliseconds(ms);
    }

    public IPAddress GetIPAddress(string key, IPAddress? defaultValue = null)
    {
        // Passing an empty default to GetString means a missing key is stored as an empty string.
        var ipString = GetString(key, string.Empty);
        if (ipString == null)
        {
            var logger = LogFactory.CreateLogger<Settings>();
            logger.LogInformation("Setting default for {SettingsKey}, value: '{Value}'.", key, IPAddress.None);
            SetIPAddress(key, IPAddress.None);
        }

        // Empty or blank text returns IPAddress.None, not defaultValue; defaultValue is used only
        // when non-blank text fails to parse, and None stands in if no default was given.
        if (string.IsNullOrWhiteSpace(ipString))
        {
            return IPAddress.None;
        }

        try
        {
            return IPAddress.Parse(ipString.Trim());
        }
        catch
        {
            defaultValue = defaultValue == null ? IPAddress.None : defaultValue;
            var logger = LogFactory.CreateLogger<Settings>();
            logger.LogWarning("Failed to parse app settings key '{SettingsKey}' value '{Value}', using default value '{DefaultValue} instead'.", key, ipString.Trim(), defaultValue);

            return defaultValue;
        }
    }

    public PhysicalAddress GetMacAddress(string key, PhysicalAddress? defaultValue = null)
    {
        var macString = GetString(key, string.Empty);
        if (macString == null)
        {
            var logger = LogFactory.CreateLogger<Settings>();
            logger.LogInformation("Setting default for {SettingsKey}, value: '{Value}'.", key, PhysicalAddress.None);
            SetMacAddress(key, PhysicalAddress.None);
        }

        // As with IP addresses, blank text gives PhysicalAddress.None and defaultValue applies
        // only to unparsable text.
        if (string.IsNullOrWhiteSpace(macString))
        {
            return PhysicalAddress.None;
        }

        try
        {
            return PhysicalAddress.Parse(macString.Trim());
        }
        catch
        {
            defaultValue = defaultValue == null ? PhysicalAddress.None : defaultValue;
            var logger = LogFactory.CreateLogger<Settings>();
            logger.LogWarning("Failed to parse app settings key '{SettingsKey}' value '{Value}', using default value '{DefaultValue} instead'.", key, macString.Trim(), defaultValue);

            return defaultValue;
        }
    }

    public void SetString(string key, string value)
    {
        InputValidation.ThrowIfNullOrWhiteSpace(key, nameof(key));
        InputValidation.ThrowIfNull(value, nameof(value));

        try
        {
            // Exceptions from the provider are caught, so a failed write never breaks the getters
            // that call SetString to store defaults; the caller gets no signal.
            _provider.SetString(key, value);
        }
        catch (Exception e)
        {
            var logger = LogFactory.CreateLogger<Settings>();
            logger.LogError(e, "An error occurred when setting app settings key '{SettingsKey}'.", key);
        }
    }

    public void SetLong(string key, long value)
    {
        // Always write number values in the invariant culture.
        var result = value.ToString(CultureInfo.InvariantCulture);
        SetString(key, result);
    }

    public void SetInt(string key, int value)
    {
        // int widens to long without loss, so ints share the long formatting and parsing.
        SetLong(key, value);
    }

    public void SetUInt16(string key, ushort value)
    {
        SetLong(key, value);
    }

    public void SetBool(string key, bool value)
    {
        // Lowercase literals rather than bool.ToString, which gives 'True' and 'False'.
        SetString(key, value ? "true" : "false");
    }

    public void SetTimeSpan(string key, TimeSpan value)
    {
        // Rounding will be more of a hazzle when reading it back.
        // 1.234 ms -> 1ms, 4.567 ms -> 5ms
        long ms = (long)Math.Round(value.TotalMilliseconds);
        SetLong(key, ms);
    }

    public void SetIPAddress(string key, IPAddress value)
    {
        // IPv4 addresses come out dotted and IPv6 in compact form, and IPAddress.Parse in
        // GetIPAddress reads both back.
        SetString(key, value.ToString());
    }

    public void SetMacAddress(string key, PhysicalAddress value)
    {
        // PhysicalAddress.ToString writes bare hex digits with no separators;
        // PhysicalAddress.Parse reads that form back.
        SetString(key, value.ToString());
    }
}
