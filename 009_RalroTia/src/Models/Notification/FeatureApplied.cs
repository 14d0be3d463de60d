using Obrotec.Device.Model;
using Obrotec.Sdk;
using Obrotec.Sdk.Models;

namespace RalroTia.Models.Notification
{
    /// <summary>
    /// Represents a notification about a successfully applied feature
    /// </summary>
    /// <param name="Id">The device's internal id</param>
    /// <param name="Serial">The device's serial number</param>
    /// <param name="ConnectionType">The device's connection type</param>
    /// <param name="Model">The device's model</param>
    /// <param name="FirmwareVersion">The device's firmware version after the fw update</param>
    /// <param name="Feature">The name of the feature that was applied</param>
    public record FeatureApplied(string Id,
                                 string Serial,
                                 ConnectionType ConnectionType,
                                 DeviceModel Model,
                                 FirmwareVersion FirmwareVersion,
                                 string Feature)
    {
        /// <summary>
        /// Builds the notification from the device's current state. Only the firmware version comes
        /// from the caller, so pass the version the feature was applied on. Id, serial, connection
        /// type and model are read from the device at the moment of the call.
        /// </summary>
        public static FeatureApplied Create(IDevice device, FirmwareVersion firmwareVersion, string feature)
        {
            // Argument order must match the record's positional parameters. Id and Serial are both
            // strings, so swapping them still compiles.
            return new FeatureApplied(device.Id, device.Serial, device.ConnectionType, device.Model, firmwareVersion, feature);
        }
    }
}
