/*
 * Builds fresh gRPC metadata from an SdkSession, adding its session ID, SDK version, OS version,
 * client name and client version under five fixed header keys, in that order.
 */
using Grpc.Core;
using Obrotec.Device.Model;

namespace Obrotec.Device.Proxy.Usb.Extensions;

internal static class SdkSessionExtension
{
    public static Metadata ToProxyHeaders(this SdkSession session)
    {
        Metadata headers = new Metadata();

        headers.Add("x-obrotec-sdk-sessionid", session.SessionIdString);
        headers.Add("x-obrotec-sdk-version", session.SdkVersion);
        headers.Add("x-obrotec-sdk-osversion", session.OsVersion);
        headers.Add("x-obrotec-sdk-clientname", session.ClientName);
        headers.Add("x-obrotec-sdk-clientversion", session.ClientVersion);

        return headers;
    }
}
