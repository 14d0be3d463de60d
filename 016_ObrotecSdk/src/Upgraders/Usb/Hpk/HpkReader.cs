/*
 * Checks an HPK package on disk and pulls its versions out of the header. Verify finds the marker
 * that ends the JSON header and deserializes the bytes before it. It then computes where the
 * payload starts and hands that offset to VerifyFiles, which hashes each listed entry. The
 * versions are read from the header whatever the hash outcome, and GetAppVersion supplies a
 * fallback when the app version is absent.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Obrotec.Sdk.Extensions;
using Obrotec.Logging;
using Microsoft.Extensions.Logging;
using Semver;

namespace Obrotec.Sdk.Upgraders.Usb.Hpk;

public static class HpkReader
{
    private static readonly byte[] HpkMarker = Encoding.UTF8.GetBytes("\0\n--97da1ea4-803a-4979-8e5d-f2aaa0799f4d--\n");

    internal static HpkVerification Verify(string filePath)
    {
        var logger = LogFactory.CreateLogger(typeof(HpkReader));

        if (!File.Exists(filePath))
        {
            return new HpkVerification(HpkVerificationResult.FileDoesNotExist);
        }

        using var fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        using var reader = new BinaryReader(fs);
        // IndexOf scans the stream for the marker. Because the header begins at offset 0, the
        // returned position is also the byte length of the JSON header.
        int headerSplitIndex = reader.IndexOf(HpkMarker);
        if (headerSplitIndex == -1)
        {
            return new HpkVerification(HpkVerificationResult.InvalidHeader);
        }

        // The scan has moved the stream, so it is rewound before the header bytes are read.
        reader.BaseStream.Position = 0;
        var headerBytes = reader.ReadBytes(headerSplitIndex);
        var hpkHeader = JsonSerializer.Deserialize<HpkHeader>(headerBytes, ObrotecSdkJsonContext.Default.HpkHeader);

        if (hpkHeader == null)
        {
            return new HpkVerification(HpkVerificationResult.InvalidHeader);
        }

        const int newLineLength = 1;
        // Payload base is the marker position plus HpkMarker.Length plus a fixed 128-byte block
        // plus one newline byte. For example, a marker at 900 gives 900 + HpkMarker.Length + 129.
        int headerLength = headerSplitIndex + HpkMarker.Length + 128 + newLineLength;
        var result = VerifyFiles(reader, hpkHeader, headerLength);
        var appVersion = GetAppVersion(hpkHeader, logger);
        var cameraVersion = SemVersionParser.IqC1AndSmartbaseToSemVersion(hpkHeader.Version?.CameraVersion);
        return new HpkVerification(result, appVersion, cameraVersion);
    }

    private static HpkVerificationResult VerifyFiles(
        BinaryReader reader,
        HpkHeader header,
        int headerLength
    ) {
        // Returns at the first mismatched entry; an empty Files map yields Valid.
        foreach (var (key, info) in header.Files) {
            reader.BaseStream.Position = (long)(headerLength + info.Offset);
            var fileData = reader.ReadBytes(info.Size);
            var hash = SHA256.HashData(fileData);
            var isValid = hash.ToHexString() == info.Sha256;
            if (!isValid) {
                return HpkVerificationResult.FileHashMismatch;
            }
        }
        return HpkVerificationResult.Valid;
    }

    private static SemVersion GetAppVersion(
        HpkHeader header,
        ILogger logger
    ) {
        if (header.Version?.AppVersion != null) {
            return SemVersionParser.IqC1AndSmartbaseToSemVersion(header.Version.AppVersion);
        }
        var fallbackAppVersion = SemVersion.Parse(
            "0.0.0-0", SemVersionStyles.Any, maxLength: 1024
        );
        logger.LogWarning(
            "'app_version' field not present in HPK header, using fallback version '{FallbackVersion}'.",
            fallbackAppVersion
        );
        return fallbackAppVersion;
    }
}
