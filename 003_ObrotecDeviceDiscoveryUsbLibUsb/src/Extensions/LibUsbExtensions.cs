/*
 * Builds Obrotec device descriptions from LibUsbDotNet devices and registry entries. Vendor and
 * product IDs are read from each source and passed to DeviceConstant, which maps them to a
 * DeviceModel and a supported-device check. A vendor ID of 0x2bd9 marks the manufacturer as
 * OBROTEC, and any other ID marks it as OTHER. Serial numbers for the Go-family models have their
 * underscores turned into dashes.
 */
using System;
using Obrotec.Device.Discovery.Usb.LibUsb.Model;
using Obrotec.Device.Model;
using LibUsbDotNet;
using LibUsbDotNet.Main;
using LibUsbDotNet.LudnMonoLibUsb;
using DeviceConstant = Obrotec.Device.Model.DeviceConstant;

namespace Obrotec.Device.Discovery.Usb.LibUsb.Extensions
{
    internal static class LibUsbExtensions
    {
        /// <summary>
        /// Builds a full descriptor that keeps a reference to the live device, with the serial
        /// number read through GetSerial.
        /// </summary>
        internal static LibUsbDeviceDescriptor ToGenericDevice(this IUsbDevice device)
        {
            // A closed device is rejected with ArgumentException before any of its descriptor
            // fields are read.
            if (!device.IsOpen)
            {
                throw new ArgumentException("Device must be open.");
            }

            bool isObrotecDevice = device.GetVid() == 0x2bd9;
            string serialNumber = device.GetSerial();

            return new LibUsbDeviceDescriptor(
                device.GetVid(),
                device.GetPid(),
                serialNumber,
                isObrotecDevice ? Manufacturer.OBROTEC : Manufacturer.OTHER,
                device.GetObrotecDeviceModel(),
                device
            );
        }
        
        internal static IDeviceDescriptor ToPartialDeviceDescriptor(this LegacyUsbRegistry device)
        {
            // Vid and Pid are ints here, so out-of-range values are clamped rather than thrown on;
            // for example, -1 becomes 0 and 70000 becomes 65535.
            ushort vid = (ushort)Math.Clamp(device.Vid, ushort.MinValue, ushort.MaxValue);
            ushort pid = (ushort)Math.Clamp(device.Pid, ushort.MinValue, ushort.MaxValue);
            bool isObrotecDevice = vid == 0x2bd9;

            DeviceModel model = DeviceConstant.GetDeviceModel(vid, pid);
            // A fresh GUID is made on every call, so the same device gets a different id each
            // time. For example, VID 0x1A2B and PID 0xC give "1A2B_000C_" followed by the GUID.
            var id = $"{vid:X4}_{pid:X4}_{Guid.NewGuid()}";

            return new PartialDeviceDescriptor(
                isObrotecDevice ? Manufacturer.OBROTEC : Manufacturer.OTHER,
                model,
                id,
                vid,
                pid
            );
        }

        internal static bool IsSupportedSdkUsbDevice(this MonoUsbDevice device)
        {
            // Convert.ToUInt16 throws OverflowException if a descriptor value does not fit a
            // ushort, unlike the clamping used for registry entries.
            return DeviceConstant.IsSupportedSdkUsbDevice(
                Convert.ToUInt16(device.Profile.DeviceDescriptor.VendorID),
                Convert.ToUInt16(device.Profile.DeviceDescriptor.ProductID));
        }

        internal static ushort GetVid(this IUsbDevice device)
        {
            // A null device yields 0 instead of throwing; GetPid below does the same.
            return device?.Info.Descriptor.VendorID ?? 0;
        }

        internal static ushort GetPid(this IUsbDevice device)
        {
            return device?.Info.Descriptor.ProductID ?? 0;
        }

        internal static string GetSerial(this IUsbDevice device)
        {
            if (device == null)
            {
                return string.Empty;
            }

            // Some devices have been observed to have a serial number in the UDEV_ or underscored format.
            // We configured the udev device attribute_check to 'ID_SERIAL_SHORT' in the udev rules file, but for
            // some reason the serial number is not getting picked up. Underscored serial numbers are uncommon, which
            // has lead to some confusion so we are replacing the underscores with real dashes here and hoping for the
            // best. 
            DeviceModel obrotecModel = device.GetObrotecDeviceModel();
            // Only these three models get their serial rewritten, and every other model keeps its
            // serial string unchanged.
            bool isGoBrreed = obrotecModel == DeviceModel.Go || 
                            obrotecModel == DeviceModel.Series3Go || 
                            obrotecModel == DeviceModel.Series3GoAndroid;
            return isGoBrreed ? 
                device.Info?.SerialString?.Replace('_', '-') ?? string.Empty : 
                device.Info?.SerialString ?? string.Empty;
        }

        private static DeviceModel GetObrotecDeviceModel(this IUsbDevice device)
        {
            // A null device passes null IDs on to DeviceConstant.GetDeviceModel.
            return DeviceConstant.GetDeviceModel(device?.GetVid(), device?.GetPid());
        }
        
        internal static string ToDescriptiveString(this UsbRegistry newDevice)
        {
            return $"Model: {newDevice.GetObrotecDeviceModel()}, " +
                   $"VID: 0x{newDevice.Vid:X4}, PID: 0x{newDevice.Pid:X4}, " +
                   $"Path: {newDevice.DevicePath}";
        }
        
        private static DeviceModel GetObrotecDeviceModel(this UsbRegistry device)
        {
            // Here an out-of-range Vid or Pid throws OverflowException, while
            // ToPartialDeviceDescriptor clamps the same fields instead.
            return DeviceConstant.GetDeviceModel(Convert.ToUInt16(device.Vid), Convert.ToUInt16(device.Pid));
        }
    }
}
