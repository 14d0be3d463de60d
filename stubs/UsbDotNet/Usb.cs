// Stand-in for the UsbDotNet library: the USB context (IUsb/Usb), its options and DI registration.
// It works over the stand-in bus of this process (Bus/UsbBus.cs) instead of libusb.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using UsbDotNet.Bus;

namespace UsbDotNet;

public interface IUsb
{
    /// <summary>Reads the serial number string descriptor of a device on the bus.</summary>
    string GetDeviceSerial(string deviceKey);

    IUsbDevice OpenDevice(string deviceKey);
}

public sealed class UsbDotNetOptions
{
    /// <summary>Level of the bus's own (the "native library's") log lines; None turns them off.</summary>
    public LogLevel NativeLibraryLogLevel { get; set; } = LogLevel.None;

    /// <summary>Unix socket on which devices of other processes plug into this process's bus; null for none.</summary>
    public string? BusSocketPath { get; set; } = Environment.GetEnvironmentVariable("USBDOTNET_BUS_SOCKET");
}

public enum UsbClass : byte
{
    PerInterface = 0x00,
    Audio = 0x01,
    Communications = 0x02,
    Hid = 0x03,
    Video = 0x0E,
    Miscellaneous = 0xEF,
    VendorSpecific = 0xFF,
}

public sealed class Usb : IUsb
{
    private readonly UsbBus _bus = UsbBus.Shared;
    private readonly ILogger _logger;

    public Usb(ILoggerFactory? loggerFactory = null, UsbDotNetOptions? options = null)
    {
        options ??= new UsbDotNetOptions();
        _logger = (loggerFactory ?? NullLoggerFactory.Instance).CreateLogger("UsbDotNet.Native");
        NativeLogLevel = options.NativeLibraryLogLevel;
        if (!string.IsNullOrEmpty(options.BusSocketPath))
            _bus.Listen(options.BusSocketPath, _logger);
    }

    internal LogLevel NativeLogLevel { get; }

    internal void NativeLog(string message, params object?[] args)
    {
        if (NativeLogLevel != LogLevel.None) _logger.Log(NativeLogLevel, message, args);
    }

    public string GetDeviceSerial(string deviceKey) => _bus.Find(deviceKey).Spec.Serial;

    public IUsbDevice OpenDevice(string deviceKey)
    {
        var device = _bus.Find(deviceKey);
        NativeLog("Device {DeviceKey} opened.", deviceKey);
        return new UsbDevice(this, device);
    }
}

public static class UsbDotNetServiceCollectionExtensions
{
    public static IServiceCollection AddUsbDotNet(this IServiceCollection services)
    {
        services.AddOptions<UsbDotNetOptions>();
        services.TryAddSingleton<IUsb>(sp => new Usb(
            sp.GetService<ILoggerFactory>(), sp.GetRequiredService<IOptions<UsbDotNetOptions>>().Value));
        return services;
    }
}
