/*
 * Lists connected USB devices, hubs and controllers, each as a List of UsbDevice.
 */
using System.Collections.Generic;
namespace CydaRix.WindowsMtrService.Domain.UsbDetection {
    /// <summary>
    /// Marks the interface Windows-only, so the platform analyzer flags calls that lack a Windows
    /// check.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public interface IUsbDetectionService
    {
        List<UsbDevice> GetConnectedUsbDevices();
        List<UsbDevice> GetUsbHubs();
        List<UsbDevice> GetUsbControllers();
    }
}
