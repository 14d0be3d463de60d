/*
 * Maps the feature description from the camera server to the TSMS function names listed in the
 * supported-functions response. Each feature that is present or enabled adds its fixed group of
 * getter and setter names, appended in a fixed order. A camera with no features still yields one
 * name, and one with every feature yields 36.
 */
using Obrotec.Sdk.Models;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Extensions;

internal static class SupportedFeaturesExtension
{
    /// <summary>
    /// Converts the camera server's supported features into HW plugin function names for the GetSupportFunctions
    /// response.
    /// </summary>
    /// <param name="supportedFeatures">Supported feature specification from the camera server.</param>
    /// <returns>List of TSMS function names.</returns>
    public static List<string> ToSupportedFunctions(this SupportedFeatures supportedFeatures)
    {
        // GetDeviceTopology is listed unconditionally as the first entry, whatever the features
        // say.
        List<string> result =
        [
            Constants.FunctionNames.GetDeviceTopology
        ];

        if (supportedFeatures.MultiCameraSystem)
        {
            result.Add(Constants.FunctionNames.GetConnectedDevices);
        }

        // The framing functions need at least two framing modes. A null list gives a null Count,
        // and the comparison is then false, so nothing is added.
        if (supportedFeatures.Framing?.Count > 1)
        {
            result.AddRange([
                Constants.FunctionNames.GetFramingMode,
                Constants.FunctionNames.SetFramingMode
            ]);
        }

        if (supportedFeatures.Ptz != null)
        {
            // Any PTZ description adds all ten PTZ names together, including persist and restore.
            result.AddRange([
                Constants.FunctionNames.GetPTZ,
                Constants.FunctionNames.SetPTZ,
                Constants.FunctionNames.GetPan,
                Constants.FunctionNames.SetPan,
                Constants.FunctionNames.GetTilt,
                Constants.FunctionNames.SetTilt,
                Constants.FunctionNames.GetZoom,
                Constants.FunctionNames.SetZoom,
                Constants.FunctionNames.PersistPTZ,
                Constants.FunctionNames.RestorePTZ
            ]);
        }

        if (supportedFeatures.Brightness != null)
        {
            result.AddRange([
                Constants.FunctionNames.GetBrightness,
                Constants.FunctionNames.SetBrightness
            ]);
        }

        if (supportedFeatures.Saturation != null)
        {
            result.AddRange([
                Constants.FunctionNames.GetSaturation,
                Constants.FunctionNames.SetSaturation
            ]);
        }

        // Persist and restore of image settings are added once when either brightness or
        // saturation exists. With both present there are six image-setting names, not eight.
        if (supportedFeatures.Brightness != null || supportedFeatures.Saturation != null)
        {
            result.AddRange([
                Constants.FunctionNames.PersistImageSettings,
                Constants.FunctionNames.RestoreImageSettings,
            ]);
        }

        if (supportedFeatures.FaceBasedExposure != null)
        {
            result.AddRange([
                Constants.FunctionNames.GetPortraitLighting,
                Constants.FunctionNames.SetPortraitLighting
            ]);
        }

        if (supportedFeatures.FramingZone)
        {
            // Framing zone support adds twelve names: a getter and setter for the toggle, the
            // zone, left, right, width and length.
            result.AddRange([
                Constants.FunctionNames.GetFramingZoneToggle,
                Constants.FunctionNames.SetFramingZoneToggle,
                Constants.FunctionNames.GetFramingZone,
                Constants.FunctionNames.SetFramingZone,
                Constants.FunctionNames.GetFramingZoneLeft,
                Constants.FunctionNames.SetFramingZoneLeft,
                Constants.FunctionNames.GetFramingZoneRight,
                Constants.FunctionNames.SetFramingZoneRight,
                Constants.FunctionNames.GetFramingZoneWidth,
                Constants.FunctionNames.SetFramingZoneWidth,
                Constants.FunctionNames.GetFramingZoneLength,
                Constants.FunctionNames.SetFramingZoneLength
            ]);
        }

        if (supportedFeatures.MtrIntelligentCamera)
        {
            result.AddRange([
                Constants.FunctionNames.GetMtrIntelligentCamera,
                Constants.FunctionNames.SetMtrIntelligentCamera
            ]);
        }

        // The list holds no duplicates, because each name belongs to exactly one group.
        return result;
    }
}
