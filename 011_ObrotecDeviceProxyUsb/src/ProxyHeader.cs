/*
 * Defines lowercase metadata header keys for the SDK session id, SDK version, OS version, client
 * name and client version. gRPC metadata requires lowercase keys, so these must stay lowercase.
 */
namespace Obrotec.Device.Proxy.Usb;

internal static class ProxyHeader
{
    internal const string SDK_SESSIONID_HEADER_KEY = "x-obrotec-sdk-sessionid";
    internal const string SDK_VERSION_HEADER_KEY = "x-obrotec-sdk-version";
    internal const string SDK_OSVERSION_HEADER_KEY = "x-obrotec-sdk-osversion";
    internal const string SDK_CLIENTNAME_HEADER_KEY = "x-obrotec-sdk-clientname";
    internal const string SDK_CLIENTVERSION_HEADER_KEY = "x-obrotec-sdk-clientversion";
}
