/*
 * Creates HcsClient instances and decides where the local socket file is expected. The factory
 * keeps one options object, and each CreateHcsClient call opens a new channel that the returned
 * client owns and disposes.
 */
using RalroTia.Proto.V1;
using Obrotec.Logging;
using Microsoft.Extensions.Logging;
using System;
using System.IO;


namespace RalroTia.Api;
public class HcsClientFactory : IHcsClientFactory
{
    private readonly HcsClientOptions _options;

    public HcsClientFactory(HcsClientOptions? options = null, ILoggerFactory? loggerFactory = null)
    {
        _options = options ?? new HcsClientOptions()
        {
            UnixSocketPath = HcsClientOptions.DefaultUnixSocketPath
        };

        // Initializes the shared LogFactory, which affects loggers created afterwards, including
        // the one each new client gets.
        if (loggerFactory != null)
            LogFactory.Initialize(loggerFactory);
    }

    public bool IsChannelAvailable()
    {
        // Only checks that the socket file exists; it does not try to connect.
        return File.Exists(_options.UnixSocketPath);
    }

    public IHcsClient CreateHcsClient()
    {
        var channel = HcsGrpcChannelFactory.CreateChannel(_options);
        var protoClient = new RalroTia.RalroTiaClient(channel);
        var logger = LogFactory.CreateLogger<HcsClient>();
        return new HcsClient(channel, protoClient, logger);
    }
}


public class HcsClientOptions
{
    public const string DefaultUnixSocketFileName = "ralrotia.sock";
    public static string DefaultUnixSocketPath => Path.Combine(DefaultUnixSocketFolderPath, DefaultUnixSocketFileName);
    /// <summary>
    /// Recomputed on every access: on macOS and iOS it points under the user's Application Support
    /// folder, elsewhere under the common application data folder.
    /// </summary>
    public static string DefaultUnixSocketFolderPath => (OperatingSystem.IsMacOS() || OperatingSystem.IsIOS())
                                                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Application Support", "Obrotec", ".grpc")
                                                    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Obrotec", ".grpc");

    public string UnixSocketPath { get; set; }

    public HcsClientOptions() 
    {
        UnixSocketPath = DefaultUnixSocketPath;
    }
}
