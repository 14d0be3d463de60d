/*
 * Reads a few string values from the local machine registry and turns them into telemetry facts: a
 * driver flighting ring, a vendor firmware pack version and a room software mode. Each public
 * method wraps its registry reads in try/catch and logs any failure as a warning when a logger is
 * given. It then returns null or RoomMode.Unknown, so callers never see an exception. All reads go
 * through one helper that opens the subkey and yields null when the key or value is missing or is
 * not a string.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Win32;

namespace RalroTia.Telemetry;

public static class AppInformation
{
    /// <summary>
    /// Gets the driver flighting 'TargetRing' value from the Windows registry setting.
    /// </summary>
    public static string? GetDriverFlightingTargetRing(ILogger? logger)
    {
        // Any exception from opening or reading the key is swallowed after logging, so the
        // telemetry caller only ever gets the value or null.
        try
        {
            return GetRegistryLocalMachineKeyValue(MicrosoftDriverFlightingKeyName, "TargetRing");
        }
        catch (Exception ex)
        {
            if (logger != null)
            {
                logger.LogWarning(ex, "GetDriverFlightingTargetRing failed. {ErrorType}: {ErrorMessage}", ex.GetType().Name, ex.Message);
            }
        }
        return null;
    }

    /// <summary>
    /// Gets the Crestron UC-Engine software package (firmware service pack) version from the Windows registry setting.
    /// </summary>
    public static string? GetCrestronUcEngineVersion(ILogger? logger)
    {
        try
        {
            // Check first if this is Cresteon UC-Engine hardware device type
            var deviceType = GetRegistryLocalMachineKeyValue(CrestronImageSettingsKeyName, "devicetype");
            // The comparison is exact and case-sensitive, so any other device type or a missing
            // value falls through to return null, which callers treat as not running on this
            // hardware.
            if (deviceType == "UC-ENGINE")
            {
                var regValue = GetRegistryLocalMachineKeyValue(CrestronPacksFirmwareKeyName, "Version");
                // On matching hardware with no version value, "0.0.0" is returned instead of null,
                // so callers still record the vendor software type.
                var regValueOrDefault = regValue ?? "0.0.0";

                if (logger != null)
                {
                    logger.LogDebug("Detected Crestron UC-Engine version: {Version}.", regValueOrDefault);
                }

                return regValueOrDefault;
            }
        }
        catch (Exception ex)
        {
            if (logger != null)
            {
                logger.LogWarning(ex, "GetCrestronUcEngineVersion failed. {ErrorType}: {ErrorMessage}", ex.GetType().Name, ex.Message);
            }
        }
        return null;
    }

    /// <summary>
    /// Gets the Crestron UC-Engine room mode (software flavor).
    /// </summary>
    public static RoomMode GetCrestronUcEngineRoomMode(ILogger? logger)
    {
        try
        {
            var imageType = GetRegistryLocalMachineKeyValue(CrestronImageSettingsKeyName, "ImageType");
            // Lowercasing makes the match case-insensitive, so "Teams" and "TEAMS" both match; a
            // missing value gives null, which matches neither branch and ends in RoomMode.Unknown.
            if (imageType?.ToLowerInvariant() == "teams")
            {
                if (logger != null)
                {
                    logger.LogDebug("Detected Crestron UC-Engine Microsoft Teams Room mode.");
                }

                return RoomMode.MsTeamsRoom;
            }
            else if (imageType?.ToLowerInvariant() == "zoom")
            {
                if (logger != null)
                {
                    logger.LogDebug("Detected Crestron UC-Engine Zoom Rooms mode.");
                }

                return RoomMode.ZoomRooms;
            }
        }
        catch (Exception ex)
        {
            if (logger != null)
            {
                logger.LogWarning(ex, "GetCrestronUcEngineRoomMode failed. {ErrorType}: {ErrorMessage}", ex.GetType().Name, ex.Message);
            }
        }

        return RoomMode.Unknown;
    }

    /// <summary>
    /// OpenSubKey with one argument opens the key read-only, and the key is disposed on return; the
    /// "as string" cast turns non-string values such as a DWORD into null rather than throwing.
    /// </summary>
    private static string? GetRegistryLocalMachineKeyValue(string keyPath, string valueName)
    {
        using RegistryKey? key = Registry.LocalMachine.OpenSubKey(keyPath);
        return key?.GetValue(valueName) as string;
    }

    /// <summary>
    /// All three key paths are relative to HKEY_LOCAL_MACHINE, because the helper always opens them
    /// from Registry.LocalMachine.
    /// </summary>
    private const string MicrosoftDriverFlightingKeyName = @"SOFTWARE\Microsoft\DriverFlighting\Partner";
    private const string CrestronImageSettingsKeyName = @"SOFTWARE\Crestron Electronics Inc.\ImageSettings";
    private const string CrestronPacksFirmwareKeyName = @"SOFTWARE\Crestron Electronics Inc.\Packs\Firmware";
}
