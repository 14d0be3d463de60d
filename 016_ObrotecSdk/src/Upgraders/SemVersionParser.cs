using System.Text;
using System.Text.RegularExpressions;
using Obrotec.CameraProto;
using Semver;

namespace Obrotec.Sdk.Upgraders
{
    /// <summary>
    /// Parsers to convert from the Obrotec legacy version format to SemVersion
    /// </summary>
    internal static class SemVersionParser
    {
        /// <summary>
        /// Matches major.minor.patch with a prerelease ending in ".number+sha.&lt;7–12 chars&gt;",
        /// for example "1.2.3-rel.4+sha.abcdef1". The match may sit inside a longer string, and
        /// only the matched part is parsed.
        /// </summary>
        private static readonly Regex LegacyVersionRegex = new Regex(@"(\d*)\.(\d*)\.(\d*)-([0-9A-Za-z-]+\.\d+\+sha\.[0-9A-Za-z-]{7,12})", 
            RegexOptions.Compiled);

        internal static SemVersion FalconToSemVersion(string versionString)
        {
            var match = LegacyVersionRegex.Match(versionString);

            if (match.Success && SemVersion.TryParse(match.ToString(), SemVersionStyles.Any, out var semVersion))
            {
                return semVersion;
            }

            // If the strict form fails, "_debug" is rewritten as the "-debug" prerelease so the
            // whole string can still be parsed.
            versionString = versionString.Replace("_debug", "-debug", StringComparison.OrdinalIgnoreCase);

            if (SemVersion.TryParse(versionString, SemVersionStyles.Any, out var version))
            {
                return version;
            }

            // Returns null when neither form parses, despite the non-nullable return type.
            return null;
        }

        /// <summary>
        /// Converts from the Obrotec legacy format (contained in a byte[] UTF-8 encoded cpio file) version to SemVersion format
        /// </summary>
        /// <param name="versionBytes">Obrotec version format</param>
        /// <returns>SemVersion formatted version</returns>
        public static SemVersion FalconCpioToSemVersion(byte[] versionBytes)
        {
            var versionString = Encoding.UTF8.GetString(versionBytes);
            return FalconToSemVersion(versionString);
        }

        /// <summary>
        /// Converts from the Obrotec API format to SemVersion  
        /// </summary>
        /// <param name="deviceVersion">Obrotec API device version</param>
        /// <returns>SemVersion formatted version</returns>
        public static SemVersion FalconApiToSemVersion(DeviceVersion deviceVersion)
        {
            // A null device or null version is parsed as an empty string instead of throwing.
            return FalconToSemVersion(deviceVersion?.Version ?? string.Empty);
        }
        
        public static SemVersion? IqC1AndSmartbaseToSemVersion(string version)
        {
            // Removes the "Smartbase-" and "ObrotecIQ-" prefixes in any letter case and turns
            // "_debug" into "-debug". A null input is treated as empty.
            var temp = (version ?? "").Replace("_debug", "-debug", StringComparison.OrdinalIgnoreCase)
                .Replace("Smartbase-", "", StringComparison.OrdinalIgnoreCase)
                .Replace("ObrotecIQ-", "", StringComparison.OrdinalIgnoreCase);

            return SemVersion.TryParse(temp, SemVersionStyles.Any, out var semVersion) ? semVersion : null;
        }
    }
}
