using System.Globalization;
using System.IO.Compression;
using System.Text;
using Obrotec.Sdk.Extensions;
using Obrotec.Sdk.Models;

namespace Obrotec.Sdk.Upgraders.Ip.Cpio;

/// <summary>
/// Reads an IP firmware package: a cpio archive in the "newc" format (110-byte ASCII headers, see
/// <see cref="CpioHeader"/>), plain or gzip-compressed. The firmware version is the text of the
/// archive's "version" entry (the first entry whose file name, at any depth, is "version"), in the
/// camera's own version format.
/// </summary>
internal sealed class CpioReader
{
    private const string VersionEntryName = "version";
    private const string TrailerName = "TRAILER!!!";
    private const int HeaderSize = 110;

    private readonly string _path;
    private byte[]? _versionBytes;

    public CpioReader(string path)
    {
        _path = path;
    }

    /// <summary>
    /// Walks the archive once, skipping every entry's data except the version entry's. Throws
    /// InvalidDataException when a header is not a newc header.
    /// </summary>
    public void Initialize()
    {
        using var file = File.OpenRead(_path);
        var isGzip = file.ReadByte() == 0x1F && file.ReadByte() == 0x8B;
        file.Position = 0;
        using Stream stream = isGzip ? new GZipStream(file, CompressionMode.Decompress) : file;
        using var reader = new BinaryReader(stream, Encoding.ASCII);

        while (true)
        {
            var headerBytes = reader.ReadBytes(HeaderSize);
            if (headerBytes.Length < HeaderSize) throw new InvalidDataException("Unexpected end of cpio archive.");
            var header = ToHeader(headerBytes);
            var magic = new string(header.Magic);
            if (magic != "070701" && magic != "070702") throw new InvalidDataException($"Not a newc cpio header: '{magic}'.");

            var nameSize = ParseHex(header.Namesize);
            var fileSize = ParseHex(header.Filesize);
            var name = Encoding.ASCII.GetString(reader.ReadBytes(nameSize)).TrimEnd('\0');
            // The name is padded so that header plus name end on a multiple of four bytes, and so
            // is the data.
            reader.RelativeSeek(Padding(HeaderSize + nameSize));
            if (name == TrailerName) return;

            if (_versionBytes == null && Path.GetFileName(name) == VersionEntryName)
            {
                _versionBytes = reader.ReadBytes(fileSize);
            }
            else
            {
                reader.RelativeSeek(fileSize);
            }
            reader.RelativeSeek(Padding(fileSize));
        }
    }

    /// <summary>
    /// Null when the archive has no version entry or its text is no version.
    /// </summary>
    public FirmwareVersion? GetFirmwareVersion()
    {
        if (_versionBytes == null) return null;
        var version = SemVersionParser.FalconCpioToSemVersion(_versionBytes);
        return version == null ? null : new FirmwareVersion(version, null, DeviceFirmwareState.NotApplicable);
    }

    private static CpioHeader ToHeader(byte[] bytes)
    {
        char[] Field(int offset, int length) => Encoding.ASCII.GetChars(bytes, offset, length);
        return new CpioHeader
        {
            Magic = Field(0, 6), Ino = Field(6, 8), Mode = Field(14, 8), Uid = Field(22, 8), Gid = Field(30, 8),
            Nlink = Field(38, 8), Mtime = Field(46, 8), Filesize = Field(54, 8), Maj = Field(62, 8), Min = Field(70, 8),
            Rmaj = Field(78, 8), Rmin = Field(86, 8), Namesize = Field(94, 8), Chksum = Field(102, 8),
        };
    }

    private static int ParseHex(char[] field) => int.Parse(new string(field), NumberStyles.HexNumber, CultureInfo.InvariantCulture);

    private static int Padding(int length) => (4 - length % 4) % 4;
}
