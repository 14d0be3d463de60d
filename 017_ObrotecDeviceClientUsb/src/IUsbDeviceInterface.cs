/*
 * USB interface identity and state; for IQ series devices, a UsbSpec below 0x0300 makes
 * UseIqHcpWriteFix return true.
 */
using System;

namespace Obrotec.Device.Client.Usb
{
    public interface IUsbDeviceInterface : IDisposable
    {
        string DeviceId { get; }
        
        string InterfaceId { get; }

        ushort VendorId { get; }

        ushort ProductId { get; }
        
        uint UsbSpec { get; }

        bool IsOpen { get; }

        bool ResetDevice();
    }
}
