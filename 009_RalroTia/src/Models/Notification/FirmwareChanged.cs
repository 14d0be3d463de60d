using Obrotec.Device.Model;
using Obrotec.Sdk;
using Obrotec.Sdk.Models;

namespace RalroTia.Models.Notification
{
    /// <summary>
    /// Represents a notification about a successfully applied firmware change
    /// </summary>
    /// <param name="Id">The device's internal id</param>
    /// <param name="Serial">The device's serial number</param>
    /// <param name="ConnectionType">The device's connection type</param>
    /// <param name="Model">The device's model after the fw update</param>
    /// <param name="FromFirmwareVersion">The device's firmware version before the fw update</param>
    /// <param name="ToFirmwareVersion">The device's firmware version after the fw update</param>
    public record FirmwareChanged(string Id,
                                  string Serial,
                                  ConnectionType ConnectionType,
                                  DeviceModel Model,
                                  FirmwareVersion FromFirmwareVersion,
                                  FirmwareVersion ToFirmwareVersion)
    {
        /// <summary>
        /// Both versions come from the caller, while the model is read from the device now. Call
        /// this after the update, so the model reflects the updated device as the record documents.
        /// Nothing here checks that the two versions differ.
        /// </summary>
        public static FirmwareChanged Create(IDevice device, FirmwareVersion fromFirmwareVersion, FirmwareVersion toFirmwareVersion)
        {
            // From and To share the FirmwareVersion type, so reversing them compiles but reports
            // the change backwards.
            return new FirmwareChanged(device.Id, device.Serial, device.ConnectionType, device.Model, fromFirmwareVersion, toFirmwareVersion);
        }
    }
}
