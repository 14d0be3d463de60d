using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.Json;
using Microsoft.Extensions.FileProviders;

namespace CydaRix.WindowsMtrService.BackgroundWorker.Configuration;

/// <summary>
/// Resolves the on-disk runtime settings overlay — the combined <c>runtime.settings.json</c> —
/// and adds it to a configuration builder.
/// </summary>
public static class RuntimeSettingsFile
{
    /// <summary>File name of the combined runtime settings overlay.</summary>
    public const string FileName = "runtime.settings.json";

    /// <summary>
    /// Absolute path of the combined settings overlay under <c>%ProgramData%\CydaRix</c>.
    /// When the folder resolves to empty, falls back to the temp directory.
    /// </summary>
    public static string ResolvePath()
    {
        // CommonApplicationData can come back empty in restricted environments, hence the
        // temp-directory fallback below.
        var common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        if (string.IsNullOrEmpty(common))
        {
            common = Path.GetTempPath();
        }

        // Path.Join does not discard the base when a segment looks rooted, so the result always
        // stays under the resolved common folder.
        return Path.Join(common, "CydaRix", FileName);
    }

    /// <summary>
    /// Adds the settings overlay as an optional JSON source right after the existing JSON sources.
    /// A no-op when the resolved directory doesn't exist.
    /// </summary>
    public static void AddTo(IConfigurationBuilder configuration)
    {
        AddTo(configuration, ResolvePath());
    }

    internal static void AddTo(IConfigurationBuilder configuration, string path)
    {
        var directory = Path.GetDirectoryName(path);
        // The directory is never created here, so the overlay is only picked up when the folder
        // already exists at startup.
        if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
        {
            return;
        }

        // The file is optional and reload is off, so a file that is missing at startup is ignored
        // and later edits need a restart to take effect.
        var source = new JsonConfigurationSource
        {
            FileProvider = new PhysicalFileProvider(directory),
            Path = Path.GetFileName(path),
            Optional = true,
            ReloadOnChange = false,
        };

        // Insert after the last JSON source so the overlay overrides the JSON files on key
        // collision, while sources added after them still take precedence.
        var insertIndex = configuration.Sources.Count;
        // The whole list is scanned so that the insert point follows the last JSON source; with no
        // JSON sources the overlay is appended at the end.
        for (var i = 0; i < configuration.Sources.Count; i++)
        {
            if (configuration.Sources[i] is JsonConfigurationSource)
            {
                insertIndex = i + 1;
            }
        }

        configuration.Sources.Insert(insertIndex, source);
    }
}
