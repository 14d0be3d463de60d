/*
 * Checks that the SDK's dependency-injection registration builds a working provider when
 * configured with an IP and a USB device monitor. ServiceMainServices points WS-Discovery probes
 * at loopback through an environment variable, then registers logging and the SDK with both
 * monitors. The first test resolves ISdk, finds exactly those two IDeviceMonitor registrations,
 * and starts monitoring with no device. The second test shows that registering a further USB
 * monitor on the same collection throws.
 */
using Microsoft.Extensions.DependencyInjection;
using Obrotec.Device.Discovery.IP;
using Obrotec.Device.Discovery.IP.Models;
using Obrotec.Sdk;

namespace Obrotec.Sdk.DependencyInjection.Tests;

public sealed class SdkServiceCollectionTests
{
    /// <summary>Registers the SDK the way 009's ServiceMain does.</summary>
    private static ServiceCollection ServiceMainServices()
    {
        // WS-Discovery probes go to this machine instead of the multicast group.
        Environment.SetEnvironmentVariable(WsDiscovery.PROBE_ADDRESS_VARIABLE, "127.0.0.1");
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddObrotecSdk(c =>
        {
            c.UseIpDeviceMonitor(option =>
            {
                option.DiscoveryOptions = DiscoveryOptions.LinkLocalOnly | DiscoveryOptions.ObrotecDevicesOnly;
                option.ProbeIntervalSeconds = 10;
                option.HeartbeatInterval = 10000;
                option.GrpcRequestTimeout = 3000;
            });
            c.UseUsbDeviceMonitor(b => b.ClientMode = UsbClientMode.Native);
        });
        return services;
    }

    [Fact]
    public async Task Sdk_resolves_with_the_ip_and_usb_monitors_and_starts_monitoring_with_no_device()
    {
        using var provider = ServiceMainServices().BuildServiceProvider();

        var sdk = provider.GetRequiredService<ISdk>();
        var monitors = provider.GetServices<IDeviceMonitor>().ToList();
        // Exactly two monitors are registered, one of each kind, so nothing else registers an
        // IDeviceMonitor.
        Assert.Equal(2, monitors.Count);
        Assert.Contains(monitors, m => m is IpDeviceMonitor);
        Assert.Contains(monitors, m => m is UsbDeviceMonitor);

        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        // WaitAsync bounds the test at ten seconds even if StartMonitoring ignores the token.
        await sdk.StartMonitoring(cts.Token).WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Empty(sdk.GetMonitoredDevices());
    }

    [Fact]
    public void A_second_usb_monitor_is_refused()
    {
        var services = ServiceMainServices();

        // The collection already holds the USB monitor from ServiceMainServices, so a second
        // UseUsbDeviceMonitor makes AddObrotecSdk throw InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => services.AddObrotecSdk(c => c.UseUsbDeviceMonitor()));
    }
}
