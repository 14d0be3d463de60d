/*
 * Builds fixed locations under an Obrotec folder in the machine-wide application data directory:
 * logs, a Config folder holding three RalroTia JSON files, and a hidden .grpc folder for Unix
 * domain socket files. Each method only combines path strings; nothing checks that the folders or
 * files exist or creates them.
 */
namespace Obrotec.Resources;

/// <summary>
/// Paths to common system resources used by Obrotec services.
/// </summary>
public static class ProgramDataPaths
{
    public static string GetObrotecProgramDataFolder()
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Obrotec");
    }

    /// <summary>
    /// Private, so callers reach config files only through the named file getters below.
    /// </summary>
    private static string GetObrotecConfigFolder()
    {
        return Path.Combine(GetObrotecProgramDataFolder(), "Config");
    }

    public static string GetServiceLogsFolder()
    {
        return Path.Combine(GetObrotecProgramDataFolder(), "Logs");
    }

    public static string GetGrpcUnixSocketFolder()
    {
        return Path.Combine(GetObrotecProgramDataFolder(), ".grpc");
    }

    public static string GetCameraServicSocketPath()
    {
        return Path.Combine(GetGrpcUnixSocketFolder(), "ralrotia.sock");
    }

    public static string GetDeviceProxySocketPath()
    {
        return Path.Combine(GetGrpcUnixSocketFolder(), "obrotec_device_proxy.sock");
    }

    public static string GetAppConfigFile()
    {
        return Path.Combine(GetObrotecConfigFolder(), "RalroTia_appsettings.json");
    }

    public static string GetLegacyServiceConfigFile()
    {
        return Path.Combine(GetObrotecConfigFolder(), "RalroTia_settings.json");
    }

    public static string GetServiceConfigFile()
    {
        return Path.Combine(GetObrotecConfigFolder(), "RalroTia_servicesettings.json");
    }
}
