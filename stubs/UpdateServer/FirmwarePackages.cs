// Stand-in update server: builds the firmware packages it offers, by the rules the SDK's readers check them with.
//  - IP (016 Upgraders/Ip/Cpio/CpioReader): a gzip-compressed newc cpio archive whose "version" entry holds the
//    version text. The "070702" (newc with checksum) form is written, each entry's checksum being the 32-bit sum of its
//    data bytes, so the archive's own integrity data is right too.
//  - USB (016 Upgraders/Usb/Hpk/HpkReader): a JSON header {version: {app_version, camera_version, autozoom-version},
//    files: {name: {size, offset, sha256}}}, the marker "\0\n--97da1ea4-803a-4979-8e5d-f2aaa0799f4d--\n", a 128-byte
//    block, a newline, then the parts; each part's offset counts from the end of that block and its sha256 is the
//    lower-case hex SHA-256 of its bytes. No blake2s is written: neither the SDK nor the stand-in camera reads it.
// A damaged package (--damaged) is what a broken download looks like: the HPK with one byte of its image flipped after
// the hashes were taken (HpkReader: FileHashMismatch), the cpio archive cut off halfway (CpioReader: unexpected end).
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UpdateServer;

public static class FirmwarePackages
{
    private static readonly byte[] HpkMarker = Encoding.UTF8.GetBytes("\0\n--97da1ea4-803a-4979-8e5d-f2aaa0799f4d--\n");

    /// <summary>The IP package of a version: rootfs image and version entry in a gzipped newc cpio archive.</summary>
    public static byte[] Cpio(string version, byte[] image, bool damaged)
    {
        var archive = new MemoryStream();
        void Pad() { while (archive.Length % 4 != 0) archive.WriteByte(0); }
        void Entry(string name, byte[] data, int ino)
        {
            var nameBytes = Encoding.ASCII.GetBytes(name + "\0");
            var checksum = 0u;
            foreach (var b in data) checksum += b;
            // magic, ino, mode, uid, gid, nlink, mtime, filesize, devmajor, devminor, rdevmajor, rdevminor, namesize, check
            var mode = name == "TRAILER!!!" ? 0 : 0x81A4; // regular file, rw-r--r--
            var header = $"070702{ino:X8}{mode:X8}{0:X8}{0:X8}{1:X8}{0:X8}{data.Length:X8}{0:X8}{0:X8}{0:X8}{0:X8}{nameBytes.Length:X8}{checksum:X8}";
            archive.Write(Encoding.ASCII.GetBytes(header));
            archive.Write(nameBytes);
            Pad();
            archive.Write(data);
            Pad();
        }
        Entry("rootfs.img", image, 1);
        Entry("version", Encoding.UTF8.GetBytes(version + "\n"), 2);
        Entry("TRAILER!!!", [], 0);

        var package = new MemoryStream();
        using (var gzip = new GZipStream(package, CompressionLevel.Fastest, leaveOpen: true)) archive.WriteTo(gzip);
        var bytes = package.ToArray();
        return damaged ? bytes[..(bytes.Length / 2)] : bytes;
    }

    /// <summary>The USB package: app version (what the camera reports once it runs it), camera version, one image part.</summary>
    public static byte[] Hpk(string appVersion, string cameraVersion, byte[] image, bool damaged)
    {
        var header = JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, object>
        {
            ["version"] = new Dictionary<string, string>
            {
                ["app_version"] = appVersion,
                ["camera_version"] = cameraVersion,
                ["autozoom-version"] = "",
            },
            ["files"] = new Dictionary<string, object>
            {
                ["image.bin"] = new Dictionary<string, object>
                {
                    ["size"] = image.Length,
                    ["offset"] = 0,
                    ["sha256"] = Convert.ToHexStringLower(SHA256.HashData(image)),
                },
            },
        });
        var package = new MemoryStream();
        package.Write(header);
        package.Write(HpkMarker);
        package.Write(new byte[128]);
        package.WriteByte((byte)'\n');
        var partStart = (int)package.Length;
        package.Write(image);
        var bytes = package.ToArray();
        if (damaged) bytes[partStart + image.Length / 2] ^= 0xFF;
        return bytes;
    }
}
