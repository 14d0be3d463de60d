/*
 * Holds shared string constants, both GUID-formatted identifiers and dotted System.Devices
 * property names, plus one helper that turns any text into a trimmed, never-null string.
 */
using System.Xml.Serialization;

namespace Obrotec.Device.Discovery.IP.Models
{
    public static class DeviceField
    {
        public const string WEB_SERVICE_ON_NETWORK_CAMERA = "43cc0de4-8ca8-4a56-805a-86fc63f21602";
        public const string WEB_SERVICE_ON_WSD_DEVICE = "782232aa-a2f9-4993-971b-aedc551346b0";
        public const string UPNP_DEVICE = "0e261de4-12f0-46e6-91ba-428607ccef64";

        public const string INTERFACE_CLASS_NETWORK_CAMERA = "b8238652-b500-41eb-b4f3-4234f7f5ae99";
        public const string INTERFACE_CLASS_CAPTURE = "65e8773d-8f56-11d0-a3b9-00a0c9223196";
        public const string INTERFACE_CLASS_VIDEO_CAMERA = "e5323777-f976-4f5b-9b55-b94699c46e44";
        public const string INTERFACE_CLASS_VIDEO = "6994ad05-93ef-11d0-a3cc-00a0c9223196";

        /// <summary>
        /// These are property names used as lookup keys, unlike the GUID-formatted values above.
        /// </summary>
        public const string DEVICE_INTERFACE_GUID = "System.Devices.InterfaceClassGuid";
        public const string DEVICE_INSTANCE_ID = "System.Devices.DeviceInstanceId";
        public const string DEVICE_INFO_ADDRESS = "System.Devices.Aep.DeviceAddress";
        public const string DEVICE_INFO_MODEL_NAME = "System.Devices.Aep.ModelName";
        public const string DEVICE_INFO_MANUFACTURER = "System.Devices.Aep.Manufacturer";
        public const string DEVICE_INFO_CAN_PAIR = "System.Devices.Aep.CanPair";
        public const string DEVICE_INFO_IS_PAIRED = "System.Devices.Aep.IsPaired";
        public const string DEVICE_INFO_IS_PRESENT = "System.Devices.Aep.IsPresent";

        public const string DEVICE_INTERFACE_ENABLED = "System.Devices.InterfaceEnabled";

        /// <summary>
        /// Returns string.Empty for null, empty or whitespace-only input, and otherwise the input
        /// with leading and trailing whitespace removed, so callers never receive null; for example
        /// "  M10 \n" yields "M10" and "   " yields "".
        /// </summary>
        public static string GetCleanNonNull(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return string.Empty;
            }
            return text.Trim();
        }
    }
}
