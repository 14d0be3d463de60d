// Stand-in for the UsbDotNet library: hotplug events (devices arriving on and leaving the stand-in bus).
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using UsbDotNet.Bus;
using UsbDotNet.Descriptor;

namespace UsbDotNet.Hotplug;

public enum UsbHotplugEventType
{
    Arrived,
    Left,
}

public sealed record UsbHotplugEvent(UsbHotplugEventType Type, IUsbDeviceDescriptor Descriptor);

/// <summary>Matches devices whose vendor id and product id are both listed.</summary>
public sealed class UsbDeviceFilter(IEnumerable<ushort> vendorIds, ISet<ushort> productIds)
{
    private readonly HashSet<ushort> _vendorIds = vendorIds.ToHashSet();

    public bool Matches(IUsbDeviceDescriptor descriptor) =>
        _vendorIds.Contains(descriptor.VendorId) && productIds.Contains(descriptor.ProductId);
}

public interface IUsbHotplugMonitor
{
    /// <summary>First an Arrived event for each matching device already present, then each change, until ct ends.</summary>
    IAsyncEnumerable<UsbHotplugEvent> Subscribe(UsbDeviceFilter filter, CancellationToken ct = default);
}

public sealed class UsbHotplugMonitor(IUsb usb) : IUsbHotplugMonitor
{
    // The bus is process-wide; the context is taken so that it (and its socket listener) exists first.
    private readonly IUsb _usb = usb;

    public async IAsyncEnumerable<UsbHotplugEvent> Subscribe(UsbDeviceFilter filter, [EnumeratorCancellation] CancellationToken ct = default)
    {
        var events = Channel.CreateUnbounded<UsbHotplugEvent>();
        using var watch = UsbBus.Shared.Watch(filter, events.Writer);
        await foreach (var hotplugEvent in events.Reader.ReadAllAsync(ct).ConfigureAwait(false))
            yield return hotplugEvent;
    }
}

public static class UsbHotplugServiceCollectionExtensions
{
    public static IServiceCollection AddUsbHotplug(this IServiceCollection services)
    {
        services.TryAddSingleton<IUsbHotplugMonitor, UsbHotplugMonitor>();
        return services;
    }
}
