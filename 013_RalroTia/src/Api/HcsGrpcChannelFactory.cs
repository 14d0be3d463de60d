/*
 * Builds a gRPC channel that carries HTTP/2 over a Unix domain socket instead of TCP. The socket
 * path from the options is checked first, then a SocketsHttpHandler whose connect callback dials
 * that path is plugged into the channel.
 */
using Grpc.Net.Client;
using Obrotec.Logging;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace RalroTia.Api;
public class HcsGrpcChannelFactory
{
    public static GrpcChannel CreateChannel(HcsClientOptions options)
    {
        return CreateChannel(null, options);
    }

    public static GrpcChannel CreateChannel(ILoggerFactory? loggerFactory, HcsClientOptions options)
    {
        if (loggerFactory != null)
            LogFactory.Initialize(loggerFactory);

        var logger = LogFactory.CreateLogger<HcsGrpcChannelFactory>();

        // Checks run in order: blank path, missing file, then on Windows the reparse-point
        // attribute. Each failure throws before a channel is built.
        string address = options.UnixSocketPath;
        if (string.IsNullOrWhiteSpace(address))
            throw new FileNotFoundException("UNIX socket path not provided.");

        if (!File.Exists(address))
            throw new FileNotFoundException("UNIX socket file not found.", address);

        bool isWindows = OperatingSystem.IsWindows();
        if (isWindows && !File.GetAttributes(address).HasFlag(FileAttributes.ReparsePoint))
            throw new IOException($"UNIX socket file must have file attribute {FileAttributes.ReparsePoint}.");

        var grpcOptions = new GrpcChannelOptions()
        {
            HttpHandler = CreateSocketsHandler(address),
        };

        logger.LogDebug("Creating gRPC channel with UNIX socket: '{SocketPath}'.", address);

        // The host in this address is nominal, because the connect callback ignores the requested
        // endpoint and always dials the socket path.
        return GrpcChannel.ForAddress("http://localhost", grpcOptions);
    }

    private static SocketsHttpHandler CreateSocketsHandler(string socketPath)
    {
        return new SocketsHttpHandler()
        {
            ConnectCallback = async (_, ct) =>
            {
                // A new socket is opened for each connection the handler makes. Passing true lets
                // the NetworkStream own it, so closing the stream closes the socket.
                var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP);
                await socket.ConnectAsync(new UnixDomainSocketEndPoint(socketPath), ct).ConfigureAwait(false);
                return new NetworkStream(socket, true);
            }
        };
    }
}
