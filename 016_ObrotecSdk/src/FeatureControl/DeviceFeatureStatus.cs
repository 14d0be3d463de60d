/*
 * Holds the availability status of each device feature; every member defaults to null despite its
 * non-nullable type, so features left out at construction read as null rather than as unavailable.
 */
namespace Obrotec.Sdk.FeatureControl;

public record DeviceFeatureStatus(
    FeatureStatus Brightness = null!,
    FeatureStatus Saturation = null!,
    FeatureStatus Ptz = null!,
    FeatureStatus Framing = null!,
    FeatureStatus FaceBasedExposure = null!,
    [property: Obsolete("Use PersonDetection instead. PeopleCount will be removed in SDK version 3.")]
    FeatureStatus PeopleCount = null!,
    FeatureStatus FramingZone = null!,
    FeatureStatus PerspectiveCorrection = null!,
    FeatureStatus MultiCameraSystem = null!,
    FeatureStatus MtrIntelligentCamera = null!,
    FeatureStatus PersonDetection = null!
);
