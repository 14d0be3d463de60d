using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Obrotec.Device.Client.Grpc;
using Obrotec.Device.Client.Usb.LibUsb;
using Obrotec.Device.Client.Usb.Monitoring;
using Obrotec.Device.Discovery.IP;
using Obrotec.Device.Discovery.Usb.LibUsb;
using Obrotec.Device.Model;
using Obrotec.Sdk.Heartbeat;
using Obrotec.Sdk.Models;
using ObrotecCamera;
using UsbDotNet;

namespace Obrotec.Sdk.Devices.Tests;

/// <summary>
/// One SDK (it is process-single) with its IP monitor (WS-Discovery probing the IP camera's loopback address, gRPC on
/// 50051 there) and its native USB monitor (UsbDotNet's bus in this process), and the stand-in cameras they find:
/// an L1 over IP, an IQ over USB (HLink) and a Crew over USB (HLink plus the gRPC tunnel).
/// </summary>
public sealed class SdkFixture : IAsyncLifetime
{
    public static readonly TimeSpan Bound = TimeSpan.FromSeconds(30);
    public static readonly IPAddress IpCameraAddress = IPAddress.Parse("127.0.12.2");

    /// <summary>The option CA the IP camera checks option certificates against (as stubs/UpdateServer's would be).</summary>
    private readonly X509Certificate2 _optionCa = CertificateRequestFor("CN=Option CA", ca: true)
        .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(2));
    private readonly string _optionCaPath = Path.Combine(Path.GetTempPath(), $"option-ca-{Guid.NewGuid():N}.pem");

    public SdkFixture()
    {
        File.WriteAllText(_optionCaPath, _optionCa.ExportCertificatePem());
        IpCamera = new(new CameraOptions
        {
            Model = DeviceModel.L1, Serial = "FTIP0001", Address = IpCameraAddress, WsDiscoveryAddress = IpCameraAddress,
            GrpcPort = 50051, RtspPort = -1, RebootTime = TimeSpan.FromMilliseconds(300), OptionCaPath = _optionCaPath,
        });
    }

    public StandInCamera IpCamera { get; }

    public StandInCamera IqCamera { get; } = new(new CameraOptions
    {
        Model = DeviceModel.IQ, Serial = "IQUSB0001", FirmwareVersion = "1.6.2", Address = null, UsbInProcess = true,
        RebootTime = TimeSpan.FromMilliseconds(300),
    });

    public StandInCamera CrewCamera { get; } = new(new CameraOptions
    {
        Model = DeviceModel.Crew, Serial = "CRUSB0001", Address = null, UsbInProcess = true,
    });

    public Sdk Sdk { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        Environment.SetEnvironmentVariable(WsDiscovery.PROBE_ADDRESS_VARIABLE, IpCameraAddress.ToString());
        await IpCamera.StartAsync();
        await IqCamera.StartAsync();
        await CrewCamera.StartAsync();

        // The heartbeat would drop the IP camera while it reboots; it is kept out of the tests' way.
        var ipMonitor = new IpDeviceMonitor(new IpDeviceMonitorOptions { ProbeIntervalSeconds = 1, HeartbeatInterval = 600_000 },
            new WsDiscovery(), new GrpcClientFactory(), new DeviceHeartbeat());
        var usb = new Usb();
        var usbDiscovery = new LibUsbDiscovery(usb);
        var usbMonitor = new UsbDeviceMonitor(usbDiscovery, new CameraUsbClientMonitor(usbDiscovery, new LibUsbCameraClientFactory(usb)));
        Sdk = new Sdk([ipMonitor, usbMonitor]);
        await Sdk.StartMonitoring(CancellationToken.None);
    }

    /// <summary>The device with this serial as the SDK hands it out, once a monitor has found it and it answers.</summary>
    public async Task<T> Device<T>(string serial) where T : IDevice
    {
        using var timeout = new CancellationTokenSource(Bound);
        while (true)
        {
            if (Sdk.GetMonitoredDevices().Values.FirstOrDefault(d => d.Serial == serial) is T device)
                return await Ready(device, timeout.Token);
            await Task.Delay(100, timeout.Token);
        }
    }

    /// <summary>
    /// A USB device is handed out as soon as it is opened; its HLink link is up once the handshake is done (about
    /// 1.5 s later), as the SDK's own upgrader allows for after a reconnect.
    /// </summary>
    public static async Task<T> Ready<T>(T device, CancellationToken ct) where T : IDevice
    {
        while (!(await device.GetFirmwareVersion(ct)).IsSuccess) await Task.Delay(200, ct);
        return device;
    }

    /// <summary>Waits for the next DeviceConnected (or DeviceDisconnected) event of the device with this serial.</summary>
    public Task<IDevice> NextEvent(string serial, bool connected)
    {
        var seen = new TaskCompletionSource<IDevice>(TaskCreationOptions.RunContinuationsAsynchronously);
        EventHandler<DeviceConnectionChangeEventArgs> handler = (_, e) =>
        {
            if (e.Device.Serial == serial) seen.TrySetResult(e.Device);
        };
        if (connected) Sdk.DeviceConnected += handler;
        else Sdk.DeviceDisconnected += handler;
        return seen.Task.WaitAsync(Bound).ContinueWith(t =>
        {
            if (connected) Sdk.DeviceConnected -= handler;
            else Sdk.DeviceDisconnected -= handler;
            return t;
        }).Unwrap();
    }

    /// <summary>An option certificate (PEM) the option CA issued for a camera serial.</summary>
    public string IssueOption(string option, string serial)
    {
        var request = CertificateRequestFor($"CN={option}, SERIALNUMBER={serial}", ca: false);
        using var issued = request.Create(_optionCa, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1), [1, 2, 3]);
        return issued.ExportCertificatePem();
    }

    private static CertificateRequest CertificateRequestFor(string subject, bool ca)
    {
        var request = new CertificateRequest(subject, ECDsa.Create(), HashAlgorithmName.SHA256);
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(ca, false, 0, true));
        return request;
    }

    public async Task DisposeAsync()
    {
        File.Delete(_optionCaPath);
        Sdk.Dispose();
        await IpCamera.DisposeAsync();
        await IqCamera.DisposeAsync();
        await CrewCamera.DisposeAsync();
    }
}

[CollectionDefinition(Name)]
public sealed class SdkCollection : ICollectionFixture<SdkFixture>
{
    public const string Name = "SDK with stand-in cameras";
}

internal static class ResultAssert
{
    public static void Success(Result result) => Assert.True(result.IsSuccess, result.ToString());

    public static T Success<T>(Result<T> result)
    {
        Assert.True(result.IsSuccess, $"{result.StatusCode}: {result.Error}");
        return result.Value!;
    }
}
