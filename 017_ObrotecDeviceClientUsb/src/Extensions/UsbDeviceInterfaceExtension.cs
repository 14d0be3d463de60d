using Obrotec.Device.Model;
using Microsoft.Extensions.Logging;

namespace Obrotec.Device.Client.Usb.Extensions;

public static class UsbDeviceInterfaceExtension
{
    /// <summary>
    /// IQ series cameras on USB 2 have a device firmware bug that is
    ///     responsible for issues during boot up (module crashing).
    ///     The fix is to write in chunks of 1 KB instead of the writer's default chunk size.
    /// </summary>
    internal static bool UseIqHcpWriteFix(this IUsbDeviceInterface device, ILogger logger)
    {
        // USB spec is BCD; values below 0x0300 mean a USB 2.x or earlier connection.
        var enableHcpWriteFix = DeviceConstant.IsObrotecIqSeries(device.VendorId, device.ProductId) && device.UsbSpec < 0x0300;
        if (enableHcpWriteFix)
        {
            logger.LogInformation("{DeviceId}: Using IQ HCP write fix. Interface: #{InterfaceId}, USB spec: {UsbSpec:X4}.",
                device.DeviceId, device.InterfaceId, device.UsbSpec);
        }

        return enableHcpWriteFix;
    }

    /// <summary>
    /// C1 and C1C firmware might write too fast and block the USB bus.
    /// </summary>
    internal static bool UseC1UsbChunkWriteTimeoutFix(this IUsbDeviceInterface device, ILogger logger)
    {
        var model = DeviceConstant.GetDeviceModel(device.VendorId, device.ProductId);
        // Applies to these models on any USB spec, unlike the IQ check.
        var enableChunkWriteTimeout = model is DeviceModel.C1 or DeviceModel.C1C;
        if (enableChunkWriteTimeout)
        {
            logger.LogInformation(
                "{DeviceId}: Using C1 USB chunk write timeout fix. Interface: #{InterfaceId}, USB spec: {UsbSpec:X4}.",
                device.DeviceId, device.InterfaceId, device.UsbSpec);
        }

        return enableChunkWriteTimeout;
    }
}
