using Obrotec.Device.Client.Grpc;
using Obrotec.Device.Client.Usb;
using Obrotec.Device.Client.Usb.LibUsb;
using Obrotec.Device.Client.Usb.Monitoring;
using Obrotec.Device.Discovery.IP;
using Obrotec.Device.Discovery.Usb;
using Obrotec.Device.Discovery.Usb.LibUsb;
using Obrotec.Device.Proxy.Usb;
using Obrotec.Device.Proxy.Usb.Discovery;
using Obrotec.Device.Proxy.Usb.Models;
using Obrotec.Sdk;
using Obrotec.Sdk.Heartbeat;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Diagnostics;
using UsbDotNet;
using UsbDotNet.Hotplug;

namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Fluent builder for configuring the Obrotec SDK services.
/// </summary>
public class SdkBuilder
{
    /// <summary>
    /// Gets the service collection.
    /// </summary>
    public IServiceCollection Services { get; }

    /// <summary>
    /// Creates a new SdkBuilder.
    /// </summary>
    /// <param name="services">The service collection.</param>
    public SdkBuilder(IServiceCollection services)
    {
        Services = services;
    }
}

/// <summary>
/// Extension methods for adding Obrotec SDK services to an IServiceCollection.
/// </summary>
public static class SdkServiceCollectionExtensions
{
    /// <summary>
    /// Adds Obrotec SDK services to the service collection.
    /// If no device monitor was configured using <see cref="UseIpDeviceMonitor"/> or <see cref="UseUsbDeviceMonitor"/>,
    /// both an IP device monitor and a USB device monitor will be configured by default.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="configure">Optional configuration action.</param>
    /// <returns>The service collection.</returns>
    public static IServiceCollection AddObrotecSdk(
        this IServiceCollection services,
        Action<SdkBuilder>? configure = null)
    {
        SdkBuilder builder = new(services);
        configure?.Invoke(builder);

        // Configure default monitors if none were configured by the user
        if (!IsAnyServiceAdded<IDeviceMonitor>(services))
        {
            // Runs after configure so user choices are seen first; if the callback already
            // registered USB, this never reaches ThrowIfUsbMonitorAdded.
            builder.UseIpDeviceMonitor().UseUsbDeviceMonitor();
        }

        // TryAdd leaves any ISdk the caller registered earlier in place.
        services.TryAddSingleton<ISdk, Obrotec.Sdk.Sdk>();

        return services;
    }

    /// <summary>
    /// Configures the SDK to use IP device communication.
    /// </summary>
    /// <param name="builder">The SDK builder.</param>
    /// <param name="configureOptions">Optional configuration for options.</param>
    /// <returns>The SDK builder for chaining.</returns>
    public static SdkBuilder UseIpDeviceMonitor(
        this SdkBuilder builder,
        Action<IpDeviceMonitorOptions>? configureOptions = null)
    {
        IpDeviceMonitorOptions options = new();

        configureOptions?.Invoke(options);

        builder.Services.AddSingleton(options);
        // The factory lambda captures this call's options instance, so the port and timeout come
        // from the first call that registers the factory, not from a later resolved
        // IpDeviceMonitorOptions.
        builder.Services.TryAddSingleton<IGrpcClientFactory>(sp => new GrpcClientFactory(options.GrpcPort, options.GrpcRequestTimeout));
        // IpDeviceMonitor is registered via its implementation type, so this check stops a second
        // call from adding a duplicate monitor. The options singleton and client factory above are
        // still added on every call, and TryAdd keeps only the first factory.
        if (!IsAnyImplementationAdded<IpDeviceMonitor>(builder.Services))
        {
            builder.Services.TryAddSingleton<IDeviceHeartbeat, DeviceHeartbeat>();
            builder.Services.TryAddSingleton<IDiscovery, WsDiscovery>();
            builder.Services.AddSingleton<IDeviceMonitor, IpDeviceMonitor>();
        }

        return builder;
    }

    /// <summary>
    /// Configures the SDK to use USB device communication.
    /// The client mode is determined by the ClientMode setting:
    /// - Auto (default): the SDK chooses the mode
    /// - Native: Direct LibUsb USB communication
    /// - Proxy: Unix socket communication via an external proxy process
    /// </summary>
    /// <param name="builder">The SDK builder.</param>
    /// <param name="configure">Optional configuration for options.</param>
    /// <returns>The SDK builder for chaining.</returns>
    /// <exception cref="InvalidOperationException">A USB device monitor is already registered.</exception>
    public static SdkBuilder UseUsbDeviceMonitor(
        this SdkBuilder builder,
        Action<UsbDeviceMonitorOptions>? configure = null)
    {
        ThrowIfUsbMonitorAdded(builder.Services);

        UsbDeviceMonitorOptions options = new();
        configure?.Invoke(options);

        // Added before the mode switch, so the options singleton is present even when the mode is
        // rejected and the method throws.
        builder.Services.AddSingleton(options);

        return options.ClientMode switch
        {
            // Auto - let the SDK decide
            UsbClientMode.Auto => ConfigureAuto(builder, options),
            // Explicit Native mode
            UsbClientMode.Native => ConfigureNative(builder, options),
            // Explicit Proxy mode
            UsbClientMode.Proxy => ConfigureProxy(builder, options),
            _ => throw new ArgumentException("Invalid USB client mode"),
        };
    }


    /// <summary>
    /// Auto mode - the SDK creates the USB device monitor for the current platform.
    /// </summary>
    private static SdkBuilder ConfigureAuto(
        SdkBuilder builder,
        UsbDeviceMonitorOptions options)
    {
        // A factory is used so the logger factory is resolved at service creation; it may be null
        // when logging is not registered.
        builder.Services.AddSingleton<IDeviceMonitor>(sp =>
        {
            ILoggerFactory? loggerFactory = sp.GetService<ILoggerFactory>();
            return Obrotec.Sdk.Monitor.UsbDeviceMonitor(loggerFactory, options);
        });

        return builder;
    }

    private static SdkBuilder ConfigureNative(
        SdkBuilder builder,
        UsbDeviceMonitorOptions options)
    {
        // Native mode needs the UsbDotNet context and hotplug services that LibUsbDiscovery and
        // the client factory consume.
        builder.Services.AddUsbDotNet();
        builder.Services.AddUsbHotplug();

        // PostConfigure runs after all Configure actions, so native library tracing is turned on
        // only when Trace is enabled for the IDeviceMonitor category, overriding any value set
        // elsewhere.
        builder.Services
            .AddOptions<UsbDotNetOptions>()
            .PostConfigure<ILoggerFactory>((usbDotNetOptions, loggerFactory) =>
            {
                ILogger<IDeviceMonitor> logger = loggerFactory.CreateLogger<IDeviceMonitor>();
                usbDotNetOptions.NativeLibraryLogLevel = logger.IsEnabled(LogLevel.Trace) ? LogLevel.Trace : LogLevel.None;
            });

        builder.Services.AddSingleton<ICameraUsbClientFactory, LibUsbCameraClientFactory>();
        builder.Services.AddSingleton<IUsbDiscovery, LibUsbDiscovery>();
        builder.Services.AddSingleton<ICameraUsbClientMonitor, CameraUsbClientMonitor>();
        // Register the monitor
        builder.Services.AddSingleton<IDeviceMonitor, UsbDeviceMonitor>();

        return builder;
    }

    private static SdkBuilder ConfigureProxy(
        SdkBuilder builder,
        UsbDeviceMonitorOptions options)
    {
        // The proxy clients receive the socket path and timeout through this separate options
        // object rather than UsbDeviceMonitorOptions.
        builder.Services.AddSingleton(new SocketGrpcClientOptions
        {
            UnixSocketPath = options.ProxyUnixSocketPath,
            ConnectionTimeoutSeconds = options.ProxyConnectionTimeoutSeconds
        });

        // Register the USB client factory.
        builder.Services.AddSingleton<ICameraUsbClientFactory, UsbProxyGrpcClientFactory>();
        builder.Services.AddSingleton<IUsbDiscovery, UsbDiscoveryGrpcClient>();
        builder.Services.AddSingleton<ICameraUsbClientMonitor, CameraUsbClientMonitor>();
        // Register the monitor
        builder.Services.AddSingleton<IDeviceMonitor, Obrotec.Sdk.UsbDeviceMonitor>();

        return builder;
    }

    [StackTraceHidden]
    private static void ThrowIfUsbMonitorAdded(IServiceCollection services)
    {
        // The options type is the marker for USB registration because ConfigureAuto registers its
        // monitor through a factory, which leaves no implementation type to look for. It is added
        // before the mode branch, so any earlier call makes a second one throw.
        if (IsAnyServiceAdded<UsbDeviceMonitorOptions>(services))
        {
            throw new InvalidOperationException("A USB device monitor is already registered.");
        }
    }


    private static bool IsAnyServiceAdded<TService>(IServiceCollection services) =>
        services.Any(service => service.ServiceType == typeof(TService));

    /// <summary>
    /// Matches only registrations made with an implementation type; instance or factory
    /// registrations of the same class are not detected.
    /// </summary>
    private static bool IsAnyImplementationAdded<TService>(IServiceCollection services) =>
        services.Any(service => service.ImplementationType == typeof(TService));
}
