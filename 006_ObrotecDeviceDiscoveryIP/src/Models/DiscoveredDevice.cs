/*
 * Models one device found on the IP network, built either from an ONVIF WS-Discovery probe match
 * or from a disco response. The factories pick the address, MAC, serial, model and manufacturer
 * out of the reply. The constructor replaces nulls with PhysicalAddress.None, IPAddress.None or
 * empty strings, so the other members can read them without null checks. Instances are immutable:
 * WithFirstSeen returns a changed copy. Equality and hashing use only MAC, IP and Serial.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using Obrotec.Device.Discovery.IP.Extensions;
using Obrotec.Device.Model;
using Microsoft.Extensions.Logging;

namespace Obrotec.Device.Discovery.IP.Models
{
    public class DiscoveredDevice : IDiscoveredDevice, IEquatable<IDiscoveredDevice>
    {
        public const string UNKNOWN_DEVICE_NAME = "Unknown Device";
        public string Name {
            get; private set;
        }
        public PhysicalAddress MAC {
            get; private set;
        }
        public bool HasMAC { get { return MAC != PhysicalAddress.None; } }

        public IPAddress IP {
            get; private set;
        }
        public bool HasIP => IP != null && !IP.Equals(IPAddress.None);

        public bool IsLinkLocal => IP.IsLinkLocal();

        public string Serial {
            get; private set;
        }
        public DeviceModel Model {
            get; private set;
        }
        public string ModelName {
            get; private set;
        }
        public Manufacturer Manufacturer {
            get; private set;
        }
        public bool IsObrotecDevice => Manufacturer == Manufacturer.OBROTEC;
        public DateTime FirstSeen { get; private set; }
        public DateTime LastSeen { get; private set; }
        internal string Scopes { get; private set; }

        public DiscoveredDevice(
            string name = UNKNOWN_DEVICE_NAME,
            PhysicalAddress mac = null,
            IPAddress ip = null,
            string serial = "",
            string scopes = null,
            DeviceModel model = DeviceModel.Unknown,
            string modelName = "",
            Manufacturer manufacturer = Manufacturer.UNKNOWN,
            DateTime? firstSeen = null,
            DateTime? lastSeen = null)
        {
            // Null arguments become sentinels, so Name, MAC, IP, Serial, Scopes and ModelName are
            // never null after construction.
            Name = name ?? UNKNOWN_DEVICE_NAME;
            MAC = mac ?? PhysicalAddress.None;
            IP = ip ?? IPAddress.None;
            Serial = serial ?? string.Empty;
            Scopes = scopes ?? string.Empty;
            Model = model;
            ModelName = modelName ?? string.Empty;
            Manufacturer = manufacturer;
            // LastSeen is set before FirstSeen so a missing firstSeen can default to the same
            // instant.
            LastSeen = lastSeen ?? DateTime.UtcNow;
            FirstSeen = firstSeen ?? LastSeen;
            // A FirstSeen later than LastSeen is clamped down to it; for example, firstSeen 10:05
            // with lastSeen 10:00 gives FirstSeen 10:00.
            if(FirstSeen > LastSeen) {
                FirstSeen = LastSeen;
            }
        }

         /// <summary>
         /// Reads every field from the probe match's scope string through ParseOnvifScopeValue. The
         /// manufacturer comes from the MAC or the hardware model name, and the model comes from
         /// the hardware name plus the camera mode. The display_name scope wins over name, and the
         /// unknown-device name is the last fallback. The object initializer runs the defaulted
         /// constructor, so FirstSeen and LastSeen are both the current UTC time.
         /// </summary>
         public static DiscoveredDevice FromProbeMatch(IPAddress ip, ProbeMatch probeMatch, ILogger logger) {
            string scopes = probeMatch.Scopes;
            PhysicalAddress mac = IpDeviceParser.MacFromString(ParseOnvifScopeValue(logger, scopes, "mac"));
            string serial = ParseOnvifScopeValue(logger, scopes, "serial");
            string modelName = ParseOnvifScopeValue(logger, scopes, "hardware");
            Manufacturer manufacturer = IpDeviceParser.ManufacturerFromMacOrModel(mac, modelName);
            string cameraMode = ParseOnvifScopeValue(logger, scopes, "camera_mode");
            IpDeviceModelInfo modelInfo = IpDeviceModelParser.FromFalconModelName(modelName, GetCameraModeForWsDiscovery(cameraMode));
            string modelNameFromName = ParseOnvifScopeValue(logger, scopes, "name");
            string modelNameFromDisplayName = ParseOnvifScopeValue(logger, scopes, "display_name");
            string name = modelNameFromDisplayName ?? modelNameFromName ?? UNKNOWN_DEVICE_NAME;

            return new DiscoveredDevice {
                Name = name,
                MAC = mac,
                IP = ip,
                Serial = serial ?? String.Empty,
                Model = modelInfo.Model,
                ModelName = modelName ?? String.Empty,
                Manufacturer = manufacturer,
                Scopes = scopes ?? String.Empty
            };
        }

        private static CameraMode GetCameraModeForWsDiscovery(string cameraMode)
        {
            // A null mode becomes an empty string. Lower-casing makes the comparison
            // case-insensitive, and only "multi-camera" maps to CrewPrimary.
            return @$"{cameraMode ?? string.Empty}".ToLowerInvariant() == "multi-camera" ? CameraMode.CrewPrimary : CameraMode.Normal;
        }

        public static IDiscoveredDevice FromDiscoResponse(IPAddress ip, DiscoResponse discoResponse)
        {
            // The reported IPv4 address is preferred. The IPv6 address is tried only when the IPv4
            // text yields IPAddress.None.
            IPAddress deviceIP = IpDeviceParser.IpFromString(discoResponse.IPv4);
            if (deviceIP.Equals(IPAddress.None)) { // discoResponse.IPv4 is blank or has no valid IP
                deviceIP = IpDeviceParser.IpFromString(discoResponse.IPv6);
            }
            if (deviceIP.Equals(IPAddress.None) || deviceIP.Equals(IPAddress.Loopback)) { // discoResponse.IPv6 is blank or has no valid IP
                deviceIP = ip;
            }
            IpDeviceModelInfo modelInfo = IpDeviceModelParser.FromFalconName(discoResponse.Type, GetCameraModeForDisco(discoResponse));
            // Disco responses carry no MAC, and the manufacturer is fixed to Obrotec. Scopes stays
            // the empty string set by the default constructor.
            return new DiscoveredDevice {
                Name = discoResponse.Type ?? String.Empty,
                MAC = PhysicalAddress.None,
                IP = deviceIP,
                Serial = discoResponse.Serial ?? String.Empty,
                Model = modelInfo.Model,
                ModelName = discoResponse.Type ?? String.Empty,
                Manufacturer = Manufacturer.OBROTEC
            };
        }

        private static CameraMode GetCameraModeForDisco(DiscoResponse discoResponse)
        {
            // Mode 1 is the crew secondary, mode 2 the crew primary, and any other value is a
            // normal camera.
            return discoResponse.Mode switch {
                1 => CameraMode.CrewSecondary,
                2 => CameraMode.CrewPrimary,
                _ => CameraMode.Normal
            };
        }

        /// <summary>
        /// Only UTC values no later than LastSeen are accepted. The change goes to a copy, so the
        /// original instance is left as it was.
        /// </summary>
        public IDiscoveredDevice WithFirstSeen(DateTime value) {
            if(value.Kind != DateTimeKind.Utc) {
                throw new ArgumentException("DateTime must be of UTC kind", "value");
            } else if(value > LastSeen) {
                throw new ArgumentException("FirstSeen must be smaller than or equal to LastSeen", "value");
            }
            var tmp = Copy();
            tmp.FirstSeen = value;
            return tmp; 
        }

        internal DiscoveredDevice Copy() {
            return new DiscoveredDevice( Name, MAC, IP, Serial, Scopes, Model, ModelName, Manufacturer, FirstSeen, LastSeen );
        }

        public bool Equals(IDiscoveredDevice other)
        {
            if (other == null) return false;

            if (ReferenceEquals(this, other)) return true;

            if (GetType() != other.GetType()) return false;

            // Two devices are equal when MAC, IP and Serial match, even if their names, models or
            // timestamps differ. Both sides must also have the exact same runtime type.
            return object.Equals(MAC, other.MAC) &&
                   IP.Equals(other.IP) &&
                   Serial == other.Serial;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IDiscoveredDevice);
        }

        public override int GetHashCode()
        {
            // The hash uses the same three fields as Equals, so equal devices hash alike.
            return HashCode.Combine(MAC, IP, Serial);
        }

        /// <summary>
        /// Parses a scope from the device scopes string. Returns null if the scope was not found in the scopes string.
        /// </summary>
        public static string ParseOnvifScopeValue(ILogger logger, string scopes, string name) {
            try {
                if (scopes == null) {
                    return null;
                }
                // The lookbehind needs the scope name followed by a slash, and the lazy body stops
                // at the first whitespace or at the end. With "…/serial/AB12 …" and name "serial",
                // the match is "AB12". The name is inserted into the pattern as is, so a name that
                // makes the pattern invalid raises the ArgumentException handled below.
                Match scopeMatch = Regex.Match(scopes, "(?<=" + name + "/).*?(?=$|\\s)", RegexOptions.IgnoreCase);
                if (scopeMatch != null && scopeMatch.Success) {
                    // Values are percent-decoded, so "Front%20Door" becomes "Front Door".
                    return Uri.UnescapeDataString(scopeMatch.Value);
                }
            } catch(ArgumentException exc) {
                // A parse error is logged when a logger is given, and the method then returns null
                // as if the scope were absent.
                logger?.LogWarning("An error occurred when parsing ONVIF scope '{ScopeName}': {ErrorMessage}",
                    name, exc.Message);
            }
            return null;
        }
    }
}
