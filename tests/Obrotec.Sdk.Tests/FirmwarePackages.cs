// Builds small firmware packages for the tests: IP packages as (gzipped) newc cpio archives, USB
// packages as HPK files (JSON header, marker, 128-byte block, newline, then the parts).
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Obrotec.Sdk.Tests;

internal static class FirmwarePackages
{
    /// <summary>
    /// Same newc layout as in IpDeviceTests, but entries get inodes counting up from 1, and the
    /// trailer gets inode 0.
    /// </summary>
    public static byte[] Cpio(params (string Name, byte[] Data)[] entries)
    {
        var output = new MemoryStream();
        void Pad() { while (output.Length % 4 != 0) output.WriteByte(0); }
        void Entry(string name, byte[] data, int ino)
        {
            // The name size in the header counts the terminating NUL, so "rootfs.img" gives 11.
            var nameBytes = Encoding.ASCII.GetBytes(name + "\0");
            var header = $"070701{ino:X8}{0x81A4:X8}{0:X8}{0:X8}{1:X8}{0:X8}{data.Length:X8}{0:X8}{0:X8}{0:X8}{0:X8}{nameBytes.Length:X8}{0:X8}";
            output.Write(Encoding.ASCII.GetBytes(header));
            output.Write(nameBytes);
            Pad();
            output.Write(data);
            Pad();
        }
        // Two entries get inodes 1 and 2, in the order given.
        var ino = 1;
        foreach (var (name, data) in entries) Entry(name, data, ino++);
        Entry("TRAILER!!!", [], 0);
        return output.ToArray();
    }

    public static byte[] Gzip(byte[] data)
    {
        var output = new MemoryStream();
        // Disposing the GZipStream before ToArray flushes the gzip trailer; leaveOpen keeps the
        // MemoryStream readable.
        using (var gzip = new GZipStream(output, CompressionLevel.Fastest, leaveOpen: true)) gzip.Write(data);
        return output.ToArray();
    }

    /// <summary>
    /// A 3001-byte rootfs.img is padded to 3004, so data padding is exercised; the version file
    /// ends with a newline.
    /// </summary>
    public static byte[] IpPackage(string version) => Gzip(Cpio(
        ("rootfs.img", new byte[3001]),
        ("meta/version", Encoding.UTF8.GetBytes(version + "\n"))));

    public static byte[] Hpk(string appVersion, string cameraVersion, params (string Name, byte[] Data)[] parts)
    {
        var files = new Dictionary<string, object>();
        var offset = 0;
        foreach (var (name, data) in parts)
        {
            // Offsets accumulate in part order, so parts of 10 and 20 bytes get offsets 0 and 10;
            // blake2s is left empty.
            files[name] = new { size = data.Length, offset, sha256 = Convert.ToHexStringLower(SHA256.HashData(data)), blake2s = "" };
            offset += data.Length;
        }
        // Anonymous types serialize with their property names as written, giving the snake_case
        // keys.
        var header = JsonSerializer.SerializeToUtf8Bytes(new { version = new { app_version = appVersion, camera_version = cameraVersion }, files });
        var output = new MemoryStream();
        output.Write(header);
        output.Write(Encoding.UTF8.GetBytes("\0\n--97da1ea4-803a-4979-8e5d-f2aaa0799f4d--\n"));
        output.Write(new byte[128]);
        output.WriteByte((byte)'\n');
        // Part data is written back to back in the same order the offsets were computed.
        foreach (var (_, data) in parts) output.Write(data);
        return output.ToArray();
    }
}
