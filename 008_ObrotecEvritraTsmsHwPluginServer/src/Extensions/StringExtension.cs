using System.Globalization;
using System.Text.RegularExpressions;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Extensions;

internal static partial class StringExtension
{
    /// <summary>
    /// Reads one entry of the Initialize product list, in the same USB\VID_xxxx&amp;PID_xxxx form as the
    /// manifest's products; any other form throws a FormatException.
    /// </summary>
    public static (ushort VendorId, ushort ProductId) ParseVidPid(this string product)
    {
        var match = VidPidRegex().Match(product.Trim());
        if (!match.Success)
            throw new FormatException($"Product '{product}' is not in USB\\VID_xxxx&PID_xxxx form.");
        return (
            ushort.Parse(match.Groups[1].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture),
            ushort.Parse(match.Groups[2].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
    }

    [GeneratedRegex(@"^USB\\VID_([A-F0-9]{4})&PID_([A-F0-9]{4}).*", RegexOptions.IgnoreCase)]
    private static partial Regex VidPidRegex();
}
