namespace Obrotec.Evritra.Tsms.HwPluginServer.Constants;

/// <summary>
/// The HW plugin function names, as the client sends them to ExecuteFunction.
/// </summary>
internal static class FunctionNames
{
    public const string GetDeviceTopology = "GetDeviceTopology";
    public const string GetConnectedDevices = "GetConnectedDevices";
    public const string GetFramingMode = "GetFramingMode";
    public const string SetFramingMode = "SetFramingMode";
    public const string GetPTZ = "GetPTZ";
    public const string SetPTZ = "SetPTZ";
    public const string GetPan = "GetPan";
    public const string SetPan = "SetPan";
    public const string GetTilt = "GetTilt";
    public const string SetTilt = "SetTilt";
    public const string GetZoom = "GetZoom";
    public const string SetZoom = "SetZoom";
    public const string PersistPTZ = "PersistPTZ";
    public const string RestorePTZ = "RestorePTZ";
    public const string GetBrightness = "GetBrightness";
    public const string SetBrightness = "SetBrightness";
    public const string GetSaturation = "GetSaturation";
    public const string SetSaturation = "SetSaturation";
    public const string PersistImageSettings = "PersistImageSettings";
    public const string RestoreImageSettings = "RestoreImageSettings";
    public const string GetPortraitLighting = "GetPortraitLighting";
    public const string SetPortraitLighting = "SetPortraitLighting";
    public const string GetFramingZoneToggle = "GetFramingZoneToggle";
    public const string SetFramingZoneToggle = "SetFramingZoneToggle";
    public const string GetFramingZone = "GetFramingZone";
    public const string SetFramingZone = "SetFramingZone";
    public const string GetFramingZoneLeft = "GetFramingZoneLeft";
    public const string SetFramingZoneLeft = "SetFramingZoneLeft";
    public const string GetFramingZoneRight = "GetFramingZoneRight";
    public const string SetFramingZoneRight = "SetFramingZoneRight";
    public const string GetFramingZoneWidth = "GetFramingZoneWidth";
    public const string SetFramingZoneWidth = "SetFramingZoneWidth";
    public const string GetFramingZoneLength = "GetFramingZoneLength";
    public const string SetFramingZoneLength = "SetFramingZoneLength";
    public const string GetMtrIntelligentCamera = "GetMtrIntelligentCamera";
    public const string SetMtrIntelligentCamera = "SetMtrIntelligentCamera";
}
