using Obrotec.Device.Model;
using Obrotec.Sdk.Devices;
using Obrotec.Sdk.Models;
using ObrotecCamera;

namespace Obrotec.Sdk.Tests;

/// <summary>
/// A stand-in camera of each USB device class plugs into the in-process stand-in USB bus; the SDK's
/// native USB monitor finds it by its vendor/product id and wraps it in the device class of its model.
/// </summary>
public class UsbDeviceMappingTests
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

    [Theory]
    [InlineData(DeviceModel.IQ, typeof(IqCameraDevice), "Obrotec IQ")]
    [InlineData(DeviceModel.L1, typeof(UsbAdapterDevice), "Obrotec L1")]
    [InlineData(DeviceModel.C1, typeof(UsbV2Device), "Obrotec C1")]
    public async Task A_usb_camera_is_announced_as_the_device_class_of_its_model(DeviceModel model, Type deviceClass, string name)
    {
        await using var camera = new StandInCamera(new CameraOptions
        {
            Model = model, Serial = $"MAP{model}", Address = null, RtspPort = -1, UsbInProcess = true,
        });
        using var monitor = Monitor.UsbDeviceMonitor(options: new UsbDeviceMonitorOptions { ClientMode = UsbClientMode.Native });
        var connected = new TaskCompletionSource<IDevice>(TaskCreationOptions.RunContinuationsAsynchronously);
        monitor.DeviceConnected += (_, e) => connected.TrySetResult(e.Device);

        await camera.StartAsync();
        await monitor.Start(SdkSession.Create("sdk-test"));
        var device = await connected.Task.WaitAsync(Wait);

        Assert.IsType(deviceClass, device);
        Assert.Equal((model, ConnectionType.Usb), (device.Model, device.ConnectionType));
        Assert.Equal(name, (await device.GetName()).Value);
    }
}
