using Semver;
using Obrotec.Device.Model;
using Obrotec.Sdk.Models;

namespace Obrotec.Sdk.Devices;

/// <summary>
/// The other half of the class: the HLink checks that throw NotSupported below the camera
/// firmware version that brought the feature.
/// </summary>
internal static partial class FirmwareFeatureSupportVersion
{
    public static void HLinkFaceBasedExposureSupportedOrThrow(this DeviceModel model, FirmwareVersion version)
        => model.SupportedInIqVersionOrThrow(version, IqFaceBasedExposure, "face based exposure");

    private static void SupportedInIqVersionOrThrow(this DeviceModel model, FirmwareVersion firmwareVersionToTest,
        SemVersion cameraVersionThatSupportsFeature, string featureName)
    {
        if (!firmwareVersionToTest.CameraVersionGreaterThanOrEqualTo(cameraVersionThatSupportsFeature))
        {
            throw new NotSupportedException($"{model} v{firmwareVersionToTest} does not support {featureName}. " +
                $"Update to v{cameraVersionThatSupportsFeature} or later.");
        }
    }
}
