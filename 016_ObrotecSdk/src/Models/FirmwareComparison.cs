namespace Obrotec.Sdk.Models;

/// <summary>
/// Selects how two firmware versions are ordered. Only the first option follows SemVer precedence
/// rules.
/// </summary>
public enum FirmwareComparison
{
  /// <summary>
  /// Prerelease versions are considered to have lesser precedence than non-prerelease versions. When neither
  /// or both versions are prerelease, they are parsed and compared lexically.
  /// </summary>
  StandardPrereleasePrecedence,

  /// <summary>
  /// Prerelease tags are ignored during comparison. When SemVer versions only differ by prerelease tag,
  /// the metadata tag will decide precedence (which is not according to the SemVer standard).
  /// </summary>
  IgnorePrerelease
}
