/*
 * Holds the settings for reaching the USB device proxy over a Unix domain socket and converts them
 * into gRPC client options. The default socket path lies under the OS common application data
 * folder, and the connection timeout stays fixed at 10 seconds.
 */
using Obrotec.Device.Proxy.Usb.Models;
using System;
using System.IO;

namespace Obrotec.Sdk;
public class UsbDeviceMonitorOptions
{
    private int _proxyConnectionTimeoutSeconds = 10;

    /// <summary>
    /// Computed again on each access from Environment.GetFolderPath.
    /// </summary>
    public static string DefaultUnixSocketFolderPath =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Obrotec", ".grpc");

    public static string DefaultProxyUnixSocketPath => Path.Combine(DefaultUnixSocketFolderPath, "obrotec_device_proxy.sock");

    internal UsbClientMode ClientMode { get; set; }

    /// <summary>
    /// Example: /{os_common_appdata_folder}/Obrotec/.grpc/obrotec_device_proxy.sock
    /// </summary>
    public string ProxyUnixSocketPath { get; set; }

    /// <summary>
    /// There is no setter, so the value is always 10.
    /// </summary>
    public int ProxyConnectionTimeoutSeconds => _proxyConnectionTimeoutSeconds;

    public UsbDeviceMonitorOptions()
    {
        ProxyUnixSocketPath = DefaultProxyUnixSocketPath;
    }

    internal SocketGrpcClientOptions ToSocketGrpcClientOptions()
    {
        // Logging is always enabled, and ClientMode is not copied into these options.
        return new SocketGrpcClientOptions()
        {
            UnixSocketPath = ProxyUnixSocketPath,
            ConnectionTimeoutSeconds = ProxyConnectionTimeoutSeconds,
            LoggingDisabled = false
        };
    }
}
