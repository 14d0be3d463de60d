/*
 * Connection settings for a gRPC client over a Unix domain socket. They default to a socket file
 * under the common application data folder and a 10-second connection timeout.
 */
namespace Obrotec.Device.Proxy.Usb.Models;

public class SocketGrpcClientOptions
{
    public static string DefaultUnixSocketFolderPath =>
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Obrotec",
            ".grpc"
        );

    public static string DefaultUnixSocketPath =>
        Path.Combine(DefaultUnixSocketFolderPath, "obrotec_device_proxy.sock");

    public string UnixSocketPath { get; set; }

    public int ConnectionTimeoutSeconds { get; set; } = 10;

    internal bool LoggingDisabled { get; set; }

    public SocketGrpcClientOptions()
    {
        UnixSocketPath = DefaultUnixSocketPath;
    }

    /// <summary>
    /// Returns a new copy with logging turned off and leaves the original options unchanged.
    /// </summary>
    internal SocketGrpcClientOptions WithLoggingDisabled() =>
        new()
        {
            UnixSocketPath = UnixSocketPath,
            ConnectionTimeoutSeconds = ConnectionTimeoutSeconds,
            LoggingDisabled = true
        };
}
