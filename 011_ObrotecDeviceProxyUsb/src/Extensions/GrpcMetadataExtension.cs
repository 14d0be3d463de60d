/*
 * Reads the SDK session headers that clients attach to gRPC calls and assembles them into an
 * SdkSession. Each header has its own reader with a fallback, so a call with no headers still
 * yields a session.
 */
using Obrotec.Device.Model;
using Obrotec.Device.Model.Extensions;
using Grpc.Core;
using Google.Protobuf;
using Obrotec.Device.Proxy.Usb.Proto.V1;
using Microsoft.Extensions.Logging;

namespace Obrotec.Device.Proxy.Usb.Extensions;

public static class GrpcMetadataExtension
{
    public static SdkSession GetSdkSession(this Metadata metadata, ILogger? logger)
    {
        // A missing or non-GUID session id is replaced by a fresh random one, so two calls without
        // the header never share an id.
        var sessionId = metadata.GetSessionId() ?? Guid.NewGuid();
        var sdkVersion = metadata.GetSdkVersion(logger);
        var osVersion = metadata.GetOsVersion();
        var clientName = metadata.GetClientName();
        var clientVersion = metadata.GetClientVersion();

        return new SdkSession(sessionId, sdkVersion, osVersion, clientName, clientVersion);
    }

    public static string GetSessionInfo(this Metadata metadata)
    {
        return metadata.GetSdkSession(logger: null).GetSessionInfo();
    }

    public static Guid? GetSessionId(this Metadata metadata)
    {
        var sessionIdStr = metadata.GetValue("x-obrotec-sdk-sessionid");
        return sessionIdStr is not null && Guid.TryParse(sessionIdStr, out var sessionId)
            ? sessionId
            : null;
    }

    public static string GetSdkVersion(this Metadata metadata, ILogger? logger)
    {
        var metadataValue = metadata.GetValue("x-obrotec-sdk-version");

        Version? sdkVersion = null;
        if (string.IsNullOrWhiteSpace(metadataValue) || !Version.TryParse(metadataValue, out sdkVersion))
        {
            logger?.LogWarning("SDK version header is missing or could not be parsed.");
        }

        return sdkVersion?.ToString() ?? "0.0.0.0";
    }

    public static string GetOsVersion(this Metadata metadata)
    {
        // An absent optional header becomes an empty string rather than null.
        return metadata.GetValue("x-obrotec-sdk-osversion") ?? "";
    }

    public static string GetClientName(this Metadata metadata)
    {
        return metadata.GetValue("x-obrotec-sdk-clientname") ?? "";
    }

    public static string GetClientVersion(this Metadata metadata)
    {
        return metadata.GetValue("x-obrotec-sdk-clientversion") ?? "";
    }
}
