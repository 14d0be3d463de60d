using Obrotec.Sdk.Models;
using Semver;

namespace Obrotec.Sdk.Upgraders.Usb.Hpk;

/// <summary>
/// Pairs a verification result with a firmware version. The extra constructor builds that version
/// from the app and camera versions, and leaves it null when no app version is given.
/// </summary>
internal record HpkVerification(HpkVerificationResult Result, FirmwareVersion? Version)
{
    internal HpkVerification(
        HpkVerificationResult Result,
        SemVersion? AppVersion=null,
        SemVersion? CameraVersion=null
    ) : this(
        Result,
        AppVersion == null ? null : new FirmwareVersion(AppVersion, CameraVersion, DeviceFirmwareState.NotApplicable)
    ) { }
}
