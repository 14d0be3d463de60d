/*
 * Builds USB device monitors that reach cameras either directly through a native USB library or
 * through a proxy server over a Unix socket with gRPC. UsbDeviceMonitor wraps the mode choice in a
 * delegate handed to DeferredUsbDeviceMonitor. The proxy is used only if an echo round trip
 * succeeds within the configured timeout. Both paths pair one discovery object with a
 * CameraUsbClientMonitor built on that same discovery and a matching client factory.
 */
using Obrotec.Device.Client.Usb.LibUsb;
using Obrotec.Device.Client.Usb.Monitoring;
using Obrotec.Device.Discovery.Usb.LibUsb;
using Obrotec.Device.Proxy.Usb;
using Obrotec.Logging;
using Microsoft.Extensions.Logging;
using UsbDotNet;

namespace Obrotec.Sdk;

public sealed class Monitor
{
    public static IDeviceMonitor UsbDeviceMonitor(ILoggerFactory? loggerFactory = null, UsbDeviceMonitorOptions? options = null)
    {
        if (loggerFactory != null)
            LogFactory.Initialize(loggerFactory);
        UsbDeviceMonitorOptions actualOptions = options ?? new UsbDeviceMonitorOptions();

        // The choice is passed as a delegate rather than made here. Native always uses direct USB,
        // Proxy throws UnavailableException when no proxy answers, and any other mode tries the
        // proxy and falls back to direct USB.
        return new DeferredUsbDeviceMonitor(() =>
        {
            return actualOptions.ClientMode switch
            {
                UsbClientMode.Native => GetUsbNativeDeviceMonitor(),
                UsbClientMode.Proxy => TryGetUsbProxyDeviceMonitor(actualOptions) ?? throw new Models.Exceptions.UnavailableException("USB proxy server not found."),
                _ => TryGetUsbProxyDeviceMonitor(actualOptions) ?? GetUsbNativeDeviceMonitor(),
            };
        }, LogFactory.CreateLogger<DeferredUsbDeviceMonitor>());
    }

    private static UsbDeviceMonitor GetUsbNativeDeviceMonitor(Device.Client.Usb.ICameraUsbClientFactory? usbClientFactory = null)
    {
        ILogger<IDeviceMonitor> logger = LogFactory.CreateLogger<IDeviceMonitor>();
        logger.LogDebug("Using direct USB discovery (no proxy).");

        // Native library logging stays off unless Trace is enabled for this logger, in which case
        // it is raised to Trace.
        UsbDotNetOptions usbDotNetOptions = new UsbDotNetOptions() { NativeLibraryLogLevel = LogLevel.None };
        if (logger.IsEnabled(LogLevel.Trace))
        {
            logger.LogDebug("Trace logging for UsbDotNet native library enabled.");
            usbDotNetOptions.NativeLibraryLogLevel = LogLevel.Trace;
        }

        // One Usb instance serves discovery and the default client factory; a passed client
        // factory replaces only the latter.
        Usb usb = new Usb(loggerFactory: LogFactory.GetFactory(), options: usbDotNetOptions);
        var usbDiscovery = new LibUsbDiscovery(usb: usb);
        return new UsbDeviceMonitor(
            usbDiscovery,
            new CameraUsbClientMonitor(
                usbDiscovery,
                usbClientFactory ?? new LibUsbCameraClientFactory(usb)));
    }

    private static UsbDeviceMonitor? TryGetUsbProxyDeviceMonitor(UsbDeviceMonitorOptions options)
    {
        ILogger<IDeviceMonitor> logger = LogFactory.CreateLogger<IDeviceMonitor>();
        // This check blocks, retrying for up to the configured connection timeout before null is
        // returned.
        if (IsProxyServerAvailable(options, LogFactory.GetFactory()))
        {
            logger.LogTrace("USB proxy server found, connecting...");

            var proxyOptions = options.ToSocketGrpcClientOptions();
            var usbDiscovery = GetUsbDiscoveryGrpcClient(proxyOptions);
            var usbFactory = new UsbProxyGrpcClientFactory(proxyOptions);
            // The same gRPC discovery client feeds both the monitor and CameraUsbClientMonitor.
            return new UsbDeviceMonitor(usbDiscovery, new CameraUsbClientMonitor(usbDiscovery, usbFactory));
        }
        else
        {
            logger.LogTrace("USB proxy server not found.");
        }

        return null;
    }

    private static Device.Proxy.Usb.Discovery.UsbDiscoveryGrpcClient GetUsbDiscoveryGrpcClient(Device.Proxy.Usb.Models.SocketGrpcClientOptions options)
    {
        // disables logging if options.LoggingDisabled is true
        return new Device.Proxy.Usb.Discovery.UsbDiscoveryGrpcClient(options.LoggingDisabled ? new Microsoft.Extensions.Logging.Abstractions.NullLoggerFactory() : null, options);
    }

    /// <summary>
    /// Checks if the proxy server is available
    /// </summary>
    public static bool IsProxyServerAvailable(UsbDeviceMonitorOptions proxyOptions, ILoggerFactory? loggerFactory = null)
    {
        // Converts the options and delegates to the socket-options overload.
        return IsProxyServerAvailable(proxyOptions.ToSocketGrpcClientOptions(), loggerFactory);
    }


    /// <summary>
    /// Checks if the proxy server is available
    /// </summary>
    /// <remarks>Use IsProxyServerAvailable overload with UsbDeviceMonitorOptions</remarks>
    [Obsolete("Use IsProxyServerAvailable overload with UsbDeviceMonitorOptions. Overload will be removed in SDK version 3.")]
    public static bool IsProxyServerAvailable(Device.Proxy.Usb.Models.SocketGrpcClientOptions proxyOptions, ILoggerFactory? loggerFactory = null)
    {
        if (loggerFactory != null)
            LogFactory.Initialize(loggerFactory);

        ILogger<SocketGrpcClientFactory> logger = LogFactory.CreateLogger<SocketGrpcClientFactory>();

        // An empty socket path or a missing directory returns false at once, without trying a
        // connection or logging the warning below.
        if (string.IsNullOrEmpty(proxyOptions.UnixSocketPath) || !Directory.Exists(Path.GetDirectoryName(proxyOptions.UnixSocketPath)))
            return false;

        logger.LogDebug("Attempting to connect to the USB proxy server...");

        if (IsProxyServerResponsive(proxyOptions))
            return true;

        logger.LogWarning("USB proxy connection failed, the server failed to respond within the {Timeout} second timeout.", proxyOptions.ConnectionTimeoutSeconds);
        return false;
    }

    private static bool IsProxyServerResponsive(Device.Proxy.Usb.Models.SocketGrpcClientOptions proxyOptions)
    {
        DateTime startTime = DateTime.UtcNow;
        // Each attempt gets one second, and a failed attempt waits out that second, so attempts
        // are about one second apart. The body always runs at least once; with a 3 second timeout
        // there are about three attempts before false is returned.
        do
        {
            using var echoCts = new CancellationTokenSource(millisecondsDelay: 1000);

            if (ProxyServerEchoIsSuccessful(proxyOptions, echoCts.Token))
                return true;

            // Later attempts run with logging disabled, so only the first failing attempt logs
            // through the gRPC client.
            proxyOptions = proxyOptions.WithLoggingDisabled();

            // wait for the echo request to time out
            echoCts.Token.WaitHandle.WaitOne();
        } while (DateTime.UtcNow - startTime < TimeSpan.FromSeconds(proxyOptions.ConnectionTimeoutSeconds));

        return false;
    }

    private static bool ProxyServerEchoIsSuccessful(Device.Proxy.Usb.Models.SocketGrpcClientOptions options, CancellationToken ct)
    {
        string? response = null;

        try
        {
            using var discovery = GetUsbDiscoveryGrpcClient(options);
            // A new client is created and disposed per attempt. Any exception counts as failure,
            // and success needs the reply to equal the sent text exactly.
            response = discovery.Echo(Device.Model.SdkSession.Internal, "Hello World", ct);
        }
        catch (Exception) { }

        return response == "Hello World";
    }
}
