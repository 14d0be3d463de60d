/*
 * Runs LibUsb discovery and the LibUsb camera client factory against a UsbDotNet bus reached over
 * a Unix socket. HLinkTestDevice instances are plugged in through UsbBusClient. Each test instance
 * gets its own socket path and Usb object, and Dispose deletes the socket file. The tests cover
 * connect and disconnect events for a supported product only, a saturation set/get round trip
 * through CameraUsbClientMonitor, and the factory's handling of an interface that another handle
 * has claimed.
 */
using Obrotec.Device.Client.Usb;
using Obrotec.Device.Client.Usb.LibUsb;
using Obrotec.Device.Client.Usb.Monitoring;
using Obrotec.Device.Model;
using Obrotec.Device.Model.Events;
using UsbDotNet;
using UsbDotNet.Bus;
using UsbDotNet.Core;

namespace Obrotec.Device.Discovery.Usb.LibUsb.Tests;

/// <summary>
/// Stand-in devices plug into the stand-in USB bus over its Unix socket, as a device process would.
/// </summary>
public sealed class UsbDeviceTests : IDisposable
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
    /// <summary>
    /// The GUID gives each test instance its own bus socket.
    /// </summary>
    private readonly string _socketPath = Path.Combine(Path.GetTempPath(), $"usbbus-{Guid.NewGuid():N}.sock");
    private readonly UsbDotNet.Usb _usb;

    public UsbDeviceTests() => _usb = new UsbDotNet.Usb(options: new UsbDotNetOptions { BusSocketPath = _socketPath });

    public void Dispose() => File.Delete(_socketPath);

    [Fact]
    public async Task Discovery_connects_a_supported_device_with_its_serial_and_disconnects_it_when_it_leaves()
    {
        using var discovery = new LibUsbDiscovery(usb: _usb);
        var connected = new TaskCompletionSource<IDeviceDescriptor>();
        var disconnected = new TaskCompletionSource<IDeviceDescriptor>();
        discovery.DeviceConnect += (_, e) => connected.TrySetResult(e.Descriptor);
        discovery.DeviceDisconnect += (_, e) => disconnected.TrySetResult(e.Descriptor);

        // A USB-to-PoE adapter is not a supported SDK device; it is plugged in first and must not be reported.
        using var adapter = UsbBusClient.PlugIn(_socketPath, HLinkTestDevice.Spec(0xBA5E, "ADAPTER"), new HLinkTestDevice());
        // The adapter is already present at Start, so reporting only the camera shows that
        // unsupported products are filtered.
        await discovery.Start(SdkSession.Create("test"));
        // Plugged in after Start, so discovery must notice a device arriving while it runs.
        var camera = UsbBusClient.PlugIn(_socketPath, HLinkTestDevice.Spec(0x1CEF, "C1-0001"), new HLinkTestDevice());

        var found = await connected.Task.WaitAsync(Wait);
        // The id is maker, model and serial joined by underscores, and Key must equal the bus's
        // key for the port.
        Assert.Equal(("Obrotec_C1_C1-0001", "C1-0001", DeviceModel.C1, camera.DeviceKey), (found.Id, found.Serial, found.Model, found.Key));

        // Unplugging the camera must raise DeviceDisconnect with the same id that DeviceConnect
        // reported.
        camera.Dispose();
        Assert.Equal(found.Id, (await disconnected.Task.WaitAsync(Wait)).Id);
    }

    [Fact]
    public async Task Client_from_the_factory_carries_hlink_frames_to_the_device_and_its_answers_back()
    {
        var device = new HLinkTestDevice();
        using var port = UsbBusClient.PlugIn(_socketPath, HLinkTestDevice.Spec(0x1CEF, "C1-0002"), device);
        // Connected clients come from the monitor's DeviceConnected event, with the factory
        // opening each discovered device.
        using var monitor = new CameraUsbClientMonitor(new LibUsbDiscovery(_usb), new LibUsbCameraClientFactory(_usb));
        var connected = new TaskCompletionSource<ICameraUsbClient>();
        monitor.DeviceConnected += (_, e) => connected.TrySetResult(e.Client);
        await monitor.Start(SdkSession.Create("test"));
        var client = await connected.Task.WaitAsync(Wait);

        // The transport greets the device about 1.5 s after it opens; commands wait for that salute.
        await Task.Delay(1000);
        await client.SetSaturation(37).WaitAsync(Wait);
        // The reply shows the value through the client, and device.Saturation shows that the set
        // command reached the device itself.
        Assert.Equal(37, await client.GetSaturation(2000).WaitAsync(Wait));
        Assert.Equal(37, device.Saturation);
    }

    [Fact]
    public async Task Factory_retries_an_interface_another_program_holds_then_gives_up_with_busy()
    {
        using var port = UsbBusClient.PlugIn(_socketPath, HLinkTestDevice.Spec(0x1CEF, "C1-0003"), new HLinkTestDevice());
        var descriptor = new TestDescriptor(port.DeviceKey);
        var factory = new LibUsbCameraClientFactory(_usb);
        var session = SdkSession.Create("test");

        // A second handle claims vendor-specific interface 0 first, so the factory finds it busy.
        var holder = _usb.OpenDevice(port.DeviceKey);
        holder.ClaimInterface(UsbClass.VendorSpecific, 0, null);
        // WaitAsync bounds the factory's retries; when they run out it must raise a UsbException
        // with ERROR_BUSY.
        var busy = await Assert.ThrowsAsync<UsbException>(() => factory.CreateCameraUsbClient(session, descriptor, CancellationToken.None).WaitAsync(Wait));
        Assert.Equal(UsbResult.ERROR_BUSY, busy.Code);

        // Once the other program lets go, the same factory opens the device.
        holder.Dispose();
        var client = await factory.CreateCameraUsbClient(session, descriptor, CancellationToken.None).WaitAsync(Wait);
        Assert.False(client.IsDisposed);

        // A disposed client lets go of the interface, so the device opens again.
        client.Dispose();
        // The third open succeeds only because disposing the previous client released the
        // interface.
        using var again = await factory.CreateCameraUsbClient(session, descriptor, CancellationToken.None).WaitAsync(Wait);
        Assert.False(again.IsDisposed);
    }

    /// <summary>
    /// A minimal descriptor: only Key comes from the plugged-in port, and Equals compares by Id
    /// alone.
    /// </summary>
    private sealed record TestDescriptor(string Key) : IDeviceDescriptor
    {
        public Manufacturer Manufacturer => Manufacturer.Obrotec;
        public DeviceModel Model => DeviceModel.C1;
        public string Serial => "C1-0003";
        public string Id => "Obrotec_C1_C1-0003";
        public ushort VendorId => 0x2BD9;
        public ushort ProductId => 0x1CEF;
        public System.Net.NetworkInformation.PhysicalAddress MacAddress => System.Net.NetworkInformation.PhysicalAddress.None;
        public System.Net.IPAddress IPAddress => System.Net.IPAddress.None;
        public bool Equals(IDeviceDescriptor? other) => other?.Id == Id;
    }
}
