/*
 * Checks how a WS-Discovery ProbeMatches reply is parsed and how its scopes become an
 * IpDeviceDescriptor. Reply builds a SOAP 1.2 envelope with a chosen RelatesTo and scope list.
 * WsDiscoveryTests uses Reply and L1Scopes to script an answering camera. The theories cover
 * telling the maker from the MAC range or the hardware-name pattern, multi-camera mode changing
 * the model, and mapping hardware names to models.
 */
using System.Net;
using System.Net.NetworkInformation;
using Microsoft.Extensions.Logging.Abstractions;
using Obrotec.Device.Discovery.IP.Models;
using Obrotec.Device.Model;

namespace Obrotec.Device.Discovery.IP.Tests;

public class ProbeMatchTests
{
    /// <summary>
    /// Scopes are space-separated onvif URIs; the mac, serial, hardware and name values here feed
    /// the descriptor checks below.
    /// </summary>
    internal const string L1Scopes = "onvif://www.onvif.org/type/video_encoder onvif://www.onvif.org/mac/90:e2:fc:90:00:01 "
        + "onvif://www.onvif.org/serial/FT1234 onvif://www.onvif.org/hardware/810-00011-AB onvif://www.onvif.org/name/L1";

    /// <summary>A WS-Discovery ProbeMatches reply as a camera sends it.</summary>
    internal static string Reply(string relatesTo, string scopes) =>
        "<?xml version=\"1.0\" encoding=\"UTF-8\"?><e:Envelope xmlns:e=\"http://www.w3.org/2003/05/soap-envelope\" "
        + "xmlns:w=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\" xmlns:d=\"http://schemas.xmlsoap.org/ws/2005/04/discovery\">"
        + $"<e:Header><w:MessageID>uuid:{Guid.NewGuid()}</w:MessageID><w:RelatesTo>{relatesTo}</w:RelatesTo>"
        + "<w:To>http://schemas.xmlsoap.org/ws/2004/08/addressing/role/anonymous</w:To>"
        + "<d:AppSequence InstanceId=\"1\" MessageNumber=\"1\"/></e:Header><e:Body><d:ProbeMatches><d:ProbeMatch>"
        + "<w:EndpointReference><w:Address>urn:uuid:cam-1</w:Address></w:EndpointReference><d:Types>dn:NetworkVideoTransmitter</d:Types>"
        + $"<d:Scopes>{scopes}</d:Scopes><d:XAddrs>http://cam/onvif/device_service</d:XAddrs><d:MetadataVersion>1</d:MetadataVersion>"
        + "</d:ProbeMatch></d:ProbeMatches></e:Body></e:Envelope>";

    /// <summary>
    /// The reply's RelatesTo, scopes, endpoint address and XAddrs must come back unchanged.
    /// </summary>
    [Fact]
    public void ReplyParsesIntoHeaderAndProbeMatch()
    {
        var reply = WsDiscoveryResponseParser.Parse(Reply("uuid:abc", L1Scopes));

        Assert.Equal("uuid:abc", reply.Header.RelatesTo);
        var match = Assert.Single(reply.Body.ProbeMatches);
        Assert.Equal(L1Scopes, match.Scopes);
        Assert.Equal("urn:uuid:cam-1", match.EndpointReference.Address);
        Assert.Equal("http://cam/onvif/device_service", match.XAddrs);
    }

    /// <summary>
    /// The first input is cut-off XML. The second is a complete envelope in the SOAP 1.1 namespace.
    /// Both must give null rather than throw.
    /// </summary>
    [Theory]
    [InlineData("<e:Envelope xmlns:e=\"http://www.w3.org/2003/05/soap-envelope\"><e:Body>")]
    [InlineData("<e:Envelope xmlns:e=\"http://schemas.xmlsoap.org/soap/envelope/\"><e:Body/></e:Envelope>")]
    public void MalformedOrNonSoap12ReplyGivesNull(string xml)
    {
        Assert.Null(WsDiscoveryResponseParser.Parse(xml));
    }

    [Fact]
    public void ScopesGiveTheDescriptor()
    {
        // The display_name scope is percent-encoded and must come back decoded as "Room A".
        var scopes = L1Scopes + " onvif://www.onvif.org/display_name/Room%20A";
        // Only the scopes are set, so the descriptor is built from them and the address alone.
        var match = new XmlProbeMatch(null, null, scopes, null, null);

        var device = IpDeviceDescriptor.FromProbeMatch(IPAddress.Parse("169.254.1.2"), match, NullLogger.Instance);

        Assert.Equal("Room A", device.Name);
        // The colon-separated lowercase MAC in the scopes must equal the plain hex form.
        Assert.Equal(PhysicalAddress.Parse("90E2FC900001"), device.MacAddress);
        Assert.Equal("FT1234", device.Serial);
        Assert.Equal("810-00011-AB", device.ModelName);
        Assert.Equal((Manufacturer.Obrotec, DeviceModel.L1), (device.Manufacturer, device.Model));
        // The id joins maker, model and serial with underscores.
        Assert.Equal("Obrotec_L1_FT1234", device.Id);
        Assert.Equal((ushort)0xA032, device.ProductId);
        Assert.True(device.IsLinkLocal);
    }

    /// <summary>
    /// Multi-camera mode turns L1 hardware (810-00011) into Crew and leaves S1 hardware (810-00014)
    /// as S1.
    /// </summary>
    [Theory]
    [InlineData("810-00011-AB", DeviceModel.Crew)]
    [InlineData("810-00014-AB", DeviceModel.S1)]
    public void MultiCameraModeTurnsOnlyL1IntoCrew(string hardware, DeviceModel expected)
    {
        var scopes = $"onvif://www.onvif.org/serial/X1 onvif://www.onvif.org/hardware/{hardware} onvif://www.onvif.org/camera_mode/Multi-Camera";

        var device = IpDeviceDescriptor.FromProbeMatch(IPAddress.Loopback, new XmlProbeMatch(null, null, scopes, null, null), null);

        Assert.Equal(expected, device.Model);
    }

    /// <summary>
    /// The first two MACs mark both ends of the Obrotec range and the third lies just past it. A
    /// foreign MAC still counts when the model matches the pattern, spaces included. An unreadable
    /// MAC with no model is Unknown. A MAC embedded in a URN string is still found.
    /// </summary>
    [Theory]
    [InlineData("90:e2:fc:90:00:00", "", Manufacturer.Obrotec)]
    [InlineData("90:e2:fc:9f:ff:ff", "", Manufacturer.Obrotec)]
    [InlineData("90:e2:fc:a0:00:00", "OtherCam", Manufacturer.Unknown)]
    [InlineData("00:11:22:33:44:55", " 810-00017-x1 ", Manufacturer.Obrotec)]
    [InlineData("not-a-mac", null, Manufacturer.Unknown)]
    [InlineData("urn:NetworkCamera#urn:uuid:aa-bb-90e2fc900123#x", null, Manufacturer.Obrotec)]
    public void VendorMacRangeOrModelPatternMarksObrotec(string mac, string? model, Manufacturer expected)
    {
        Assert.Equal(expected, IpDeviceParser.ManufacturerFromMacOrModel(IpDeviceParser.MacFromString(mac), model));
    }

    /// <summary>
    /// The part number sets the model. A pattern match with an unknown number still gives Obrotec.
    /// Leaving out the trailing suffix means no match at all.
    /// </summary>
    [Theory]
    [InlineData("810-00011-AB", Manufacturer.Obrotec, DeviceModel.L1)]
    [InlineData("810-00008-AB", Manufacturer.Obrotec, DeviceModel.Unknown)]
    [InlineData("810-00011-", Manufacturer.Unknown, DeviceModel.Unknown)]
    public void ModelPatternGivesMakerAndModel(string name, Manufacturer manufacturer, DeviceModel model)
    {
        var info = IpDeviceModelParser.FromFalconModelName(name);

        Assert.Equal((manufacturer, model), (info.Manufacturer, info.Model));
    }
}
