/*
 * Turns the manifest's product entries into the set of known device models. Each entry is parsed
 * as a Windows USB device path into vendor and product ids and looked up with DeviceConstant.
 * Models reported as Unknown are dropped, and the set removes duplicates.
 */
using System.Text.RegularExpressions;
using Obrotec.Device.Model;
using Obrotec.Evritra.Tsms.HwPluginServer.Manifest;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Extensions;

#pragma warning disable CA1305 // Specify IFormatProvider
internal static partial class HwPluginManifestExtension
{
    public static HashSet<DeviceModel> GetDeviceModels(this HwPluginManifest manifest)
    {
        var result = new HashSet<DeviceModel>();

        var deviceModels = manifest.Products.Select(ParseVidPid)
            .Select(vp => DeviceConstant.GetDeviceModel(vp.vid, vp.pid))
            .Where(m => m != DeviceModel.Unknown);

        foreach (var model in deviceModels)
            result.Add(model);

        return result;
    }

    internal static (ushort vid, ushort pid) ParseVidPid(string deviceId)
    {
        // Example: "USB\VID_1A2B&PID_03FF\X" gives (0x1A2B, 0x03FF); a string that does not match
        // yields (0, 0).
        var match = WindowsDevicePathRegex().Match(deviceId);
        if (!match.Success)
            return (0, 0);
        // Parsing cannot fail here, because the regex admits exactly four hex digits and any such
        // value fits a ushort.
        return (
            ushort.Parse(match.Groups[1].Value, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture),
            ushort.Parse(match.Groups[2].Value, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture));
    }

    [GeneratedRegex(@"^USB\\VID_([A-F0-9]{4})&PID_([A-F0-9]{4}).*", RegexOptions.IgnoreCase)]
    private static partial Regex WindowsDevicePathRegex();
}
#pragma warning restore CA1305 // Specify IFormatProvider
