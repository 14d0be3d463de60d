using System.Net.Sockets;
using Grpc.Net.Client;
using Obrotec.Device.Proxy.Usb.Models;
using Microsoft.Extensions.Logging;

namespace Obrotec.Device.Proxy.Usb;

/// <summary>
/// Makes gRPC channels to the USB proxy server: HTTP/2 without TLS over its Unix socket.
/// </summary>
public sealed class SocketGrpcClientFactory
{
    public static GrpcChannel CreateChannel(ILoggerFactory? loggerFactory, SocketGrpcClientOptions options)
    {
        var endPoint = new UnixDomainSocketEndPoint(options.UnixSocketPath);
        var handler = new SocketsHttpHandler
        {
            ConnectTimeout = TimeSpan.FromSeconds(options.ConnectionTimeoutSeconds),
            ConnectCallback = async (_, ct) =>
            {
                var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
                try
                {
                    await socket.ConnectAsync(endPoint, ct).ConfigureAwait(false);
                    return new NetworkStream(socket, ownsSocket: true);
                }
                catch
                {
                    socket.Dispose();
                    throw;
                }
            }
        };

        // The host name is not used for the connection; the socket path decides where it goes.
        return GrpcChannel.ForAddress("http://localhost", new GrpcChannelOptions
        {
            HttpHandler = handler,
            DisposeHttpClient = true,
            LoggerFactory = options.LoggingDisabled ? null : loggerFactory
        });
    }
}
