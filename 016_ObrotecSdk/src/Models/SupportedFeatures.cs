using Obrotec.Sdk.Detectors;

namespace Obrotec.Sdk.Models;

/// <summary>
/// What a device supports; a null set means the device does not offer that feature. The slots
/// follow those of <see cref="FeatureControl.DeviceFeatureStatus"/>.
/// </summary>
public record SupportedFeatures(
    Interval? Brightness = null,
    Interval? Saturation = null,
    PtzRange? Ptz = null,
    HashSet<FramingMode>? Framing = null,
    HashSet<Toggle>? FaceBasedExposure = null,
    [property: Obsolete("Use PersonDetection instead. PeopleCount will be removed in SDK version 3.")]
    HashSet<PeopleCountMode>? PeopleCount = null,
    bool FramingZone = false,
    HashSet<PerspectiveCorrection>? PerspectiveCorrection = null,
    bool MultiCameraSystem = false,
    bool MtrIntelligentCamera = false,
    HashSet<DetectorMode>? PersonDetection = null
);
