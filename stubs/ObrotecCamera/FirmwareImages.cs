// Stand-in camera: reads the version out of the firmware files the host uploads (an HPK package over USB, a cpio
// image over IP), the same way the SDK's own readers find it (016 HpkReader, FirmwareChecker/CpioReader).
using System.IO.Compression;
using System.Text;
using System.Text.Json;

namespace ObrotecCamera;

public static class FirmwareImages
{
    private static readonly byte[] HpkMarker = Encoding.UTF8.GetBytes("\0\n--97da1ea4-803a-4979-8e5d-f2aaa0799f4d--\n");

    /// <summary>version.app_version of the JSON header in front of the HPK marker; null if the file is no HPK.</summary>
    public static string? HpkAppVersion(byte[] hpk)
    {
        var split = hpk.AsSpan().IndexOf(HpkMarker);
        if (split < 0) return null;
        try
        {
            using var header = JsonDocument.Parse(hpk.AsMemory(0, split));
            return header.RootElement.TryGetProperty("version", out var version)
                   && version.TryGetProperty("app_version", out var app) && app.ValueKind == JsonValueKind.String
                ? app.GetString()
                : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>Text of the version entry of a (maybe gzipped) newc cpio image; null if there is none.</summary>
    public static string? CpioVersion(byte[] image)
    {
        if (image.Length > 2 && image[0] == 0x1f && image[1] == 0x8b)
        {
            using var gz = new GZipStream(new MemoryStream(image), CompressionMode.Decompress);
            using var plain = new MemoryStream();
            gz.CopyTo(plain);
            image = plain.ToArray();
        }
        var offset = 0;
        while (offset + 110 <= image.Length && Encoding.ASCII.GetString(image, offset, 6) is "070701" or "070702")
        {
            int Field(int index) => Convert.ToInt32(Encoding.ASCII.GetString(image, offset + 6 + index * 8, 8), 16);
            var fileSize = Field(6);
            var nameSize = Field(11);
            var name = Encoding.ASCII.GetString(image, offset + 110, Math.Max(0, nameSize - 1));
            var dataStart = Align4(offset + 110 + nameSize);
            if (name == "TRAILER!!!" || dataStart + fileSize > image.Length) break;
            if (Path.GetFileName(name) == "version")
                return Encoding.UTF8.GetString(image, dataStart, fileSize).Trim();
            offset = Align4(dataStart + fileSize);
        }
        return null;
    }

    private static int Align4(int value) => (value + 3) & ~3;
}
