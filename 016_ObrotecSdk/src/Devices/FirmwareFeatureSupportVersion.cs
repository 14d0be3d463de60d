/*
 * Holds the minimum firmware versions at which device features appear, with DeviceModel extensions
 * that decide from model, connection type and firmware whether a feature is available. The bool
 * checks return false for models they don't list. The smartbase OrThrow checks raise
 * NotSupportedException, while the IQ ones pass a threshold and a feature label to
 * SupportedInIqVersionOrThrow. Camera-feature thresholds are compared with the sub-device version
 * when one exists, otherwise with the main device; smartbase thresholds are compared with the main
 * device version only. A version equal to its threshold passes.
 */
using Semver;
using Obrotec.Device.Model;
using Obrotec.Sdk.Models;

namespace Obrotec.Sdk.Devices;

internal static partial class FirmwareFeatureSupportVersion
{
    // Device
    public static readonly SemVersion IqAutoZoomSet = new SemVersion(1, 3, 1);
    public static readonly SemVersion IqErrorLoggerReadSimple = new SemVersion(1, 3, 11);
    public static readonly SemVersion IqGetSetPtz = new SemVersion(1, 3, 22);
    public static readonly SemVersion IqFaceBasedExposure = new SemVersion(1, 4, 20);
    public static readonly SemVersion IqGetPtzMinMax = new SemVersion(1, 5, 0); 
    public static readonly SemVersion IqGetImageSettings = new SemVersion(1, 5, 1);
    public static readonly SemVersion IqAutoZoomMode = new SemVersion(1, 6, 0);
    public static readonly SemVersion IqGalleryView = new SemVersion(1, 6, 0);
    /// <summary>
    /// GeniusFramingSupported also applies this threshold to Canvas, while the other models listed
    /// in both checks skip the version test.
    /// </summary>
    public static readonly SemVersion CanvasGetAutozoomStatus = new SemVersion(1, 5, 6);
    
    // Falcon specific features - all funcitons specific to falcon supported, as per device release-notes.
    public static readonly SemVersion FalconAddFeatureOption = new SemVersion(1, 5, 1);
    public static readonly SemVersion FalconGetDeviceFeatures = new SemVersion(1, 5, 10);
    public static readonly SemVersion FalconGalleryView = new SemVersion(1, 5, 30);
    public static readonly SemVersion FalconNewFwImageFormat = new SemVersion(1, 6, 0);
    /// <summary>
    /// NormalizedPtzApiSupported compares this with the camera version, so camera 1.8.9 fails and
    /// 1.9.0 passes.
    /// </summary>
    public static readonly SemVersion FalconNormalizedPtzApi = new SemVersion(1, 9, 0);

    // Smartbase
    public static readonly SemVersion SmartbaseMinFalconFwUpdate = new SemVersion(1, 3, 0);
    public static readonly SemVersion SmartbaseStreamStatus = new SemVersion(1, 7, 3);
    public static readonly SemVersion SmartbaseGetSetTime = new SemVersion(1, 7, 9);

    // ReachLink HLink features
    public static void HLinkAutozoomSupportedOrThrow(this DeviceModel model, FirmwareVersion version)
        => model.SupportedInIqVersionOrThrow(version, IqAutoZoomSet, "auto zoom");
    /// <summary>
    /// Delegates to SupportedInIqVersionOrThrow with the 1.6.0 threshold and the label "auto zoom
    /// modes".
    /// </summary>
    public static void HLinkAutozoomModeSupportedOrThrow(this DeviceModel model, FirmwareVersion version)
        => model.SupportedInIqVersionOrThrow(version, IqAutoZoomMode, "auto zoom modes");

    /// <summary>
    /// Only these models use the camera-version rule; every other model returns false whatever
    /// its firmware.
    /// </summary>
    public static bool HLinkAutozoomModeSupported(this DeviceModel model, FirmwareVersion firmwareVersion)
        => (model == DeviceModel.Canvas || model == DeviceModel.IQ || model == DeviceModel.IQwithMic || model == DeviceModel.One || model == DeviceModel.OneWithMic)
            && firmwareVersion.CameraVersionGreaterThanOrEqualTo(IqAutoZoomMode);

    /// <summary>
    /// L1/S1 use the Falcon threshold of 1.5.30 and IQ models use the IQ threshold of
    /// 1.6.0, so the same version can pass for one and fail for the other.
    /// </summary>
    public static bool GalleryViewSupported(this DeviceModel model, FirmwareVersion firmwareVersion)
        => ((model is DeviceModel.S1 or DeviceModel.L1)
            && firmwareVersion.CameraVersionGreaterThanOrEqualTo(FalconGalleryView))
        || ((model is DeviceModel.IQ or DeviceModel.IQwithMic)
            && firmwareVersion.CameraVersionGreaterThanOrEqualTo(IqGalleryView));

    /// <summary>
    /// True for UsbAdapter, C1, S1, L1 and C1MTR with camera firmware 1.9.0 or later; the trailing
    /// or-pattern covers both L1 and C1MTR, and every other model returns false.
    /// </summary>
    public static bool NormalizedPtzApiSupported(this DeviceModel model, FirmwareVersion firmwareVersion)
        => (model is DeviceModel.UsbAdapter || model is DeviceModel.C1 || model is DeviceModel.S1 
                                                     || model is DeviceModel.L1 or DeviceModel.C1MTR)
        && firmwareVersion.CameraVersionGreaterThanOrEqualTo(FalconNormalizedPtzApi);

    public static void HLinkGetSetPtzSupportedOrThrow(this DeviceModel model, FirmwareVersion version)
        => model.SupportedInIqVersionOrThrow(version, IqGetSetPtz, "HLink PTZ");

    public static void HLinkGetImageSettingsSupportedOrThrow(this DeviceModel model, FirmwareVersion version)
        => model.SupportedInIqVersionOrThrow(version, IqGetImageSettings, "HLink color/exposure get value");

    public static void HLinkErrorLoggerReadSimpleSupportedOrThrow(this DeviceModel model, FirmwareVersion version)
        => model.SupportedInIqVersionOrThrow(version, IqErrorLoggerReadSimple, "HLink error log read");

    // SmartBase HLink commands - support is determined by smartbase firmware version, not camera/device firmware
    public static void HLinkStreamStatusSupportedOrThrow(this DeviceModel model, ConnectionType connectionType, FirmwareVersion firmwareVersion)
    {
        // C1 models (standalone) skip the adapter check entirely and never throw here.
        if (model == DeviceModel.C1 || model == DeviceModel.C1MTR) return; // standalone cameras are not smartbase devices
        // An S1 over USB with main firmware 1.7.5 passes this 1.7.3 threshold, but the same device
        // fails HLinkGetSetTimeSupportedOrThrow, which needs 1.7.9.
        model.SupportedInSmartbaseVersionOrThrow(connectionType, firmwareVersion, SmartbaseStreamStatus, "HLink stream status");
    }

    public static void HLinkGetSetTimeSupportedOrThrow(this DeviceModel model, ConnectionType connectionType, FirmwareVersion firmwareVersion)
    {
        if (model == DeviceModel.C1 || model == DeviceModel.C1MTR) return; // standalone cameras are not smartbase devices
        model.SupportedInSmartbaseVersionOrThrow(connectionType, firmwareVersion, SmartbaseGetSetTime, "HLink get/set time");
    }

    // HLink minMax zoom/tilt/pan command for Camera FW >= SemVersion(1, 5, 0)
    public static bool HLinkGetPtzMinMaxSupported(this DeviceModel model, FirmwareVersion firmwareVersion)
        => (model == DeviceModel.Canvas || model == DeviceModel.IQ || model == DeviceModel.IQwithMic || model == DeviceModel.One || model == DeviceModel.OneWithMic)
            && firmwareVersion.CameraVersionGreaterThanOrEqualTo(IqGetPtzMinMax);
    
    /// <summary>
    /// Only USB connections qualify; IQ, IQwithMic, One and OneWithMic qualify at any firmware,
    /// while Canvas needs camera firmware 1.5.6 or later.
    /// </summary>
    public static bool AutozoomStatusSupported(this DeviceModel model, ConnectionType connectionType, FirmwareVersion firmwareVersion)
        => connectionType == ConnectionType.Usb && (model == DeviceModel.IQ || model == DeviceModel.IQwithMic || model == DeviceModel.One || model == DeviceModel.OneWithMic
            || (model == DeviceModel.Canvas && firmwareVersion.CameraVersionGreaterThanOrEqualTo(CanvasGetAutozoomStatus)));
    
    /// <summary>
    /// Narrower than AutozoomStatusSupported: One and OneWithMic are excluded, IQ and IQwithMic
    /// pass at any firmware, and Canvas needs camera 1.5.6.
    /// </summary>
    public static bool GeniusFramingSupported(this DeviceModel model, ConnectionType connectionType, FirmwareVersion firmwareVersion)
        => connectionType == ConnectionType.Usb && (model == DeviceModel.IQ || model == DeviceModel.IQwithMic
            || (model == DeviceModel.Canvas && firmwareVersion.CameraVersionGreaterThanOrEqualTo(CanvasGetAutozoomStatus)));
    
    // Support for updating device firmware through USB adapters.
    // This is not currently supported for Canvas, as the old USB-adapter
    // firmware in the field do not respect this compatibility rule.
    public static bool UpdateThroughUsbAdapterSupported(this DeviceModel model, ConnectionType connectionType, FirmwareVersion firmwareVersion)
        => connectionType == ConnectionType.Usb
           && model is DeviceModel.S1 or DeviceModel.L1 or DeviceModel.UsbAdapter
           && firmwareVersion.CameraVersionGreaterThanOrEqualTo(SmartbaseMinFalconFwUpdate);
    
    /// <summary>
    /// Tests the sub-device firmware when it is present, otherwise the main device. Equal versions
    /// pass because the precedence comparison returns 0. For example, main 1.7.9, sub 1.5.0 and
    /// threshold 1.6.0 give false, since only the sub-device version is compared. A null version
    /// throws ArgumentNullException.
    /// </summary>
    internal static bool CameraVersionGreaterThanOrEqualTo(this FirmwareVersion firmwareVersionToTest,
            SemVersion versionThatSupportsFeature,
            FirmwareComparison comparisonType = FirmwareComparison.IgnorePrerelease)
    {
        ArgumentNullException.ThrowIfNull(firmwareVersionToTest, nameof(firmwareVersionToTest));
        
        var testVersion    = FirmwareVersion.GetVersionForComparison(firmwareVersionToTest.SubDevice ?? firmwareVersionToTest.MainDevice, comparisonType);
        var versionRequired = FirmwareVersion.GetVersionForComparison(versionThatSupportsFeature, comparisonType);
        
        return testVersion.ComparePrecedenceTo(versionRequired) >= 0;
    }
    
     /// <summary>
     /// Ignores any sub-device and compares only the main device version, which is what the
     /// smartbase checks test.
     /// </summary>
     internal static bool MainDeviceVersionGreaterThanOrEqualTo(this FirmwareVersion firmwareVersionToTest,
            SemVersion versionThatSupportsFeature,
            FirmwareComparison comparisonType = FirmwareComparison.IgnorePrerelease)
    {
        ArgumentNullException.ThrowIfNull(firmwareVersionToTest, nameof(firmwareVersionToTest));
        
        var testVersion    = FirmwareVersion.GetVersionForComparison(firmwareVersionToTest.MainDevice, comparisonType);
        var versionRequired = FirmwareVersion.GetVersionForComparison(versionThatSupportsFeature, comparisonType);
        
        return testVersion.ComparePrecedenceTo(versionRequired) >= 0;
    }
    
    /// <summary>
    /// Checks model and connection before the version, so a non-USB connection throws the model
    /// message whatever the firmware. Only a USB-connected Crew, S1, L1 or UsbAdapter reaches the
    /// main-device version test.
    /// </summary>
    private static void SupportedInSmartbaseVersionOrThrow(this DeviceModel model,
        ConnectionType connectionType, FirmwareVersion firmwareVersionToTest,
        SemVersion adapterVersionThatSupportsFeature, string featureName)
    {
        switch (model)
        {
            // The when guard applies to all four models, so a Crew on any other connection type
            // falls to default and throws.
            case DeviceModel.Crew or DeviceModel.S1 or DeviceModel.L1 or DeviceModel.UsbAdapter
                when connectionType == ConnectionType.Usb:
                break;
            default:
                throw new NotSupportedException($"{connectionType} connected {model} does not support {featureName}.");
        }

        if (!firmwareVersionToTest.MainDeviceVersionGreaterThanOrEqualTo(adapterVersionThatSupportsFeature))
        {
            throw new NotSupportedException($"USB adapter v{firmwareVersionToTest} does not support {featureName}. " +
                $"Update to v{adapterVersionThatSupportsFeature} or later.");
        }
    }
}
