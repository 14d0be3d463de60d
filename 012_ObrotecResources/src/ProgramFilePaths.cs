/*
 * Builds install locations under Obrotec in Program Files, plus the system driver store, as plain
 * combined paths with no existence checks.
 */
namespace Obrotec.Resources;

public class ProgramFilePaths
{
    public static string GetObrotecProgramFilesFolder()
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Obrotec");
    }

    public static string GetFirmwareFolder(string subfolder)
    {
        // A rooted subfolder makes Path.Combine discard everything before it.
        return Path.Combine(GetObrotecProgramFilesFolder(), "Firmware", subfolder);
    }

    public static string GetCameraFramesFolder()
    {
        return Path.Combine(GetObrotecProgramFilesFolder(), "VirtualCameraFrames");
    }

    public static string GetWuFileRepositoryFolder()
    {
        return Path.Combine(Environment.SystemDirectory, "DriverStore", "FileRepository");
    }

    public static string GetIpCameraDriverInfFile()
    {
        return Path.Combine(GetObrotecProgramFilesFolder(), @"IP Camera Driver", "huddlyipcam.inf");
    }
}
