using Obrotec.Device.Model;
using Obrotec.Sdk;
using Obrotec.Sdk.Models;

namespace RalroTia.Models.Notification
{
    /// <summary>
    /// Represents a notification about a feature not being correctly applied during a firmware update
    /// </summary>
    /// <param name="Id">The device's internal id</param>
    /// <param name="Serial">The device's serial number</param>
    /// <param name="ConnectionType">The device's connection type</param>
    /// <param name="Model">The device's model</param>
    /// <param name="FirmwareVersion">The device's firmware version after the fw update</param>
    /// <param name="Feature">The name of the feature that was not correctly applied</param>
    /// <param name="Reason">The reason that the feature was not correctly applied due to</param>
    public record FeatureApplyFailed(string Id,
                                    string Serial,
                                    ConnectionType ConnectionType,
                                    DeviceModel Model,
                                    FirmwareVersion FirmwareVersion,
                                    string Feature,
                                    string Reason)
    {
        /// <summary>
        /// Same as FeatureApplied.Create plus a reason. The reason is stored as given, with no
        /// check for null or empty. Device fields are read when this is called, so call it while
        /// the device object still describes the unit that failed.
        /// </summary>
        public static FeatureApplyFailed Create(IDevice device, FirmwareVersion firmwareVersion, string feature, string reason)
        {
            // Feature and Reason are both strings and sit next to each other. Keep them in this
            // order, because a swap compiles silently and produces a misleading notification.
            return new FeatureApplyFailed(device.Id, device.Serial, device.ConnectionType, device.Model, firmwareVersion, feature, reason);
        }
    }
}
