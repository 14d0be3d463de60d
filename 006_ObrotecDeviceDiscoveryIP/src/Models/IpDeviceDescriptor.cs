using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using MessagePack;
using Obrotec.Device.Discovery.IP.Extensions;
using Obrotec.Device.Model;

namespace Obrotec.Device.Discovery.IP.Models;

using PhysicalAddress = System.Net.NetworkInformation.PhysicalAddress;

/// <summary>
/// Key is the IP address text while Id and equality follow Id, so two records can share an Id under
/// different keys.
/// </summary>
public class IpDeviceDescriptor : IDiscoveredDevice
{
    public string Key => IPAddress.ToString();
    public DateTime FirstSeen { get; private set; }

    /// <summary>
    /// The hardware address of the device
    /// </summary>
    public PhysicalAddress MacAddress { get; init; }

    /// <summary>
    /// The currentleased IP-address
    /// </summary>
    public IPAddress IPAddress { get; init; }


    /// <summary>
    /// The device's serial number
    /// </summary>
    public string Serial { get; init; }

    /// <summary>
    /// Available from SDK version 2.18.0, this Id will uniquely identify an IP device across its roaming history in the network.
    /// Note:
    /// * The Id may be the given serial number of the device.
    /// If no serial number is provided, the Id will be based on MAC address and device model.
    /// If either serial number of MAC address is not provided, the Id will based on model and IP address.
    /// The Id may change during the lifetime of the device if the provided serial number changes.
    /// On versions of IP device product family devices below G2 the Id may change between boots due to serial number changes.
    /// </summary>
    public string Id { get; init; }

    /// <summary>
    /// The device model, see <see cref="DeviceModel"/>.
    /// Note: DeviceModelExtension.GetModelName may return a model name different from this and the Property ModelName
    /// </summary>
    public DeviceModel Model { get; init; }

    /// <summary>
    /// The device modelname, same as returned by DeviceModelExtension.GetModelName
    /// Note: DeviceModelExtension.GetModelName may return a model name different from this and the Property ModelName
    /// </summary>
    [Obsolete("Property will be removed in SDK version 3.")]
    public string ModelName { get; init; }

    /// <summary>
    /// Tells which manufacturer this device belongs to
    /// </summary>
    public Manufacturer Manufacturer { get; init; }

    /// <summary>
    /// Tells when this device was last observed during scan.
    /// Will be the same as FirstSeen if this is the first time the device was discovered.
    /// </summary>
    public DateTime LastSeen { get; init; }
    public ushort VendorId { get; init; }
    public ushort ProductId { get; init; }

    /// <summary>
    /// The name sent by the device in it's broadcast messages
    /// </summary>
    internal string DisplayName { get; init; }

    /// <summary>
    /// the ONVIF scopes published from the device.
    /// </summary>
    internal string Scopes { get; init; }

    // Obsolete IDiscoveredDevice members, read from the properties above.
    public string Name => DisplayName;
    public PhysicalAddress MAC => MacAddress;
    public bool HasMAC => !MacAddress.Equals(PhysicalAddress.None);
    public IPAddress IP => IPAddress;
    public bool HasIP => !IPAddress.Equals(IPAddress.None);
    public bool IsLinkLocal => IPAddress.IsLinkLocal();
    public bool IsObrotecDevice => Manufacturer == Manufacturer.Obrotec;

    /// <summary>
    /// Construct an IpDeviceDescriptor providing device specific values.
    /// Note the FirstSeen timestamp will be the same as LastSeen if FirstSeen is not provided or provided before LastSeen.
    /// Providing the FirstSeen timestamp is much prefered if it is known, as it will reset if IP change or netwcomk partition heal.
    /// </summary>
    public IpDeviceDescriptor(string name = "", PhysicalAddress mac = null, IPAddress ip = null, string serial = "", string scopes = null, DeviceModel model = default, string modelName = "", Manufacturer manufacturer = default, DateTime? firstSeen = null, DateTime? lastSeen = null)
    {
        // An empty name falls back to the model name; a null name is kept as null.
        DisplayName = name == "" ? modelName : name;
        MacAddress = mac ?? PhysicalAddress.None;
        IPAddress = ip ?? IPAddress.None;
        Serial = serial ?? string.Empty;
        Scopes = scopes ?? string.Empty;
        Model = model;
        Manufacturer = manufacturer;
        ModelName = modelName;

        // Timestamps default to the current UTC time, and FirstSeen is clamped so it never lies
        // after LastSeen.
        LastSeen = lastSeen ?? DateTime.UtcNow;
        FirstSeen = firstSeen ?? LastSeen;
        if (FirstSeen > LastSeen) FirstSeen = LastSeen;

        // Id is computed after the null defaults above, so it never sees null serial, MAC or IP.
        Id = DeviceConstant.GetDeviceId(Manufacturer, Model, Serial, MacAddress, IPAddress);

        var (vendorId, productId) = model.GetVidPid();
        VendorId = vendorId;
        ProductId = productId;
    }

    internal static IpDeviceDescriptor FromProbeMatch(IPAddress ip, Models.XmlProbeMatch probeMatch, ILogger logger)
    {
        var scopes = probeMatch.Scopes;
        var macString = ParseOnvifScopeValue(logger, scopes, "mac");
        var mac = IpDeviceParser.MacFromString(macString);
        var serial = ParseOnvifScopeValue(logger, scopes, "serial");
        var hardwareModel = ParseOnvifScopeValue(logger, scopes, "hardware");
        // The manufacturer is taken from the MAC, or from the hardware model name.
        var manufacturer = IpDeviceParser.ManufacturerFromMacOrModel(mac, hardwareModel);

        var cameraModeString = ParseOnvifScopeValue(logger, scopes, "camera_mode");

        var modelInfo = IpDeviceModelParser.FromFalconModelName(hardwareModel, GetCameraModeForWsDiscovery(cameraModeString));

        var name = ParseOnvifScopeValue(logger, scopes, "name");
        // display_name wins over name, and an empty string is used when neither scope is present.
        var displayName = ParseOnvifScopeValue(logger, scopes, "display_name") ?? name ?? "";

        // Only the display name is passed as the name, so hardwareModel becomes ModelName only.
        return new IpDeviceDescriptor(displayName, mac, ip, serial ?? "", scopes: scopes, model: modelInfo.Model, hardwareModel ?? string.Empty, manufacturer);
    }

    private static CameraMode GetCameraModeForWsDiscovery(string cameraMode)
    {
        // Only "multi-camera", matched case-insensitively, maps to CrewPrimary; anything else,
        // including a missing value, is Normal.
        return (cameraMode ?? string.Empty).ToLowerInvariant() == "multi-camera" ? CameraMode.CrewPrimary : CameraMode.Normal;
    }

    public IpDeviceDescriptor WithFirstSeen(DateTime value)
    {
        // A non-UTC value is rejected so it stays comparable with the UTC default used for
        // LastSeen.
        if (value.Kind != DateTimeKind.Utc) throw new ArgumentException("DateTime must be of UTC kind", nameof(value));
        if (value > LastSeen) throw new ArgumentException("FirstSeen must be smaller than or equal to LastSeen", nameof(value));
        // Returns a modified copy; the current instance is left unchanged.
        var ret = this.Copy();
        ret.FirstSeen = value;
        return ret;
    }

    internal IpDeviceDescriptor Copy()
    {
        // Id and the vendor and product ids are recomputed from these values, not copied.
        return new IpDeviceDescriptor(DisplayName, MacAddress, IPAddress, Serial, Scopes, Model, ModelName, Manufacturer, FirstSeen, LastSeen);
    }

    /// <summary>
    /// Value based object equality, compared by Id.
    /// </summary>
    public bool Equals(IDeviceDescriptor other)
    {
        if (other == null) return false;
        if (ReferenceEquals(this, other)) return true;
        // Instances of different runtime types are never equal, even when their Ids match.
        if (this.GetType() != other.GetType()) return false;

        return Id == other.Id;
    }

    public override bool Equals(object obj)
    {
        return this.Equals(obj as IDeviceDescriptor);
    }

    public override int GetHashCode() => Id.GetHashCode();

    public override string ToString()
    {
        return Id;
    }

    // Use a Regex to match the value of the ONVIF scope with the given name.
    // Example: ParseOnvifScopeValue(logger, "mac/11:22:33:44:55:66", "mac") returns "11:22:33:44:55:66".
    public static string ParseOnvifScopeValue(ILogger logger, string scopes, string name)
    {
        try
        {
            if (scopes == null) return null;
            // The scope name is put into the pattern unescaped, and the value runs lazily up to
            // the first whitespace or end of string. For "serial/AB12 mac/x" and "serial" this
            // gives "AB12".
            var match = Regex.Match(scopes, "(?<=" + name + "/).*?(?=$|\\s)", RegexOptions.IgnoreCase);
            if (match is not null && match.Success)
            {
                // The value is percent-decoded, so "name/Room%20A" gives "Room A".
                return Uri.UnescapeDataString(match.Value);
            }
        }
        catch (ArgumentException e)
        {
            // A bad pattern or escape sequence is logged when a logger is given, and null is
            // returned.
            if (logger != null)
                logger.LogWarning("An error occurred when parsing ONVIF scope '{ScopeName}': {ErrorMessage}",
                    name, e.Message);
        }
        return null;
    }
}
