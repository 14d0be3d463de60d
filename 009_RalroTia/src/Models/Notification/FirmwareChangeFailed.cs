using Obrotec.Device.Model;
using Obrotec.Sdk;
using Obrotec.Sdk.Models;

namespace RalroTia.Models.Notification
{
    /// <summary>
    /// Represents a notification about a failed firmware change
    /// </summary>
    /// <param name="Id">The device's internal id</param>
    /// <param name="Serial">The device's serial number</param>
    /// <param name="ConnectionType">The device's connection type</param>
    /// <param name="Model">The device's model</param>
    /// <param name="FromFirmwareVersion">The device's firmware version before the fw update</param>
    /// <param name="ToFirmwareVersion">The device's firmware version after the fw update</param>
    /// <param name="Reason">The reason that the firmware update failed</param>
    public record FirmwareChangeFailed(string Id,
                                       string Serial,
                                       ConnectionType ConnectionType,
                                       DeviceModel Model,
                                       FirmwareVersion FromFirmwareVersion,
                                       FirmwareVersion ToFirmwareVersion,
                                       string Reason)
    {
        /// <summary>
        /// The model is read from the device when this is called. The To version is the requested
        /// target and need not match what the device is running. The reason is stored unchecked,
        /// including null or empty values.
        /// </summary>
        public static FirmwareChangeFailed Create(IDevice device, FirmwareVersion fromFirmwareVersion, FirmwareVersion toFirmwareVersion, string reason)
        {
            // From and To share a type, as do Id, Serial and Reason. Each of these pairs could be
            // swapped without a compiler error, so keep this order.
            return new FirmwareChangeFailed(device.Id, device.Serial, device.ConnectionType, device.Model, fromFirmwareVersion, toFirmwareVersion, reason);
        }
    }
}
