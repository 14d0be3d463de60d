// Stand-in camera: answers WS-Discovery probes (SOAP 1.2 over UDP port 3702 of its address) with a unicast
// ProbeMatch whose RelatesTo is the probe's MessageID and whose scopes give mac, serial, hardware (model part number)
// and name, the shape 006 WsDiscovery/WsDiscoveryResponseParser reads.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using Obrotec.Device.Model;

namespace ObrotecCamera;

public sealed class WsDiscoveryResponder : IDisposable
{
    private static readonly XNamespace Addressing = "http://schemas.xmlsoap.org/ws/2004/08/addressing";
    private static readonly XNamespace Discovery = "http://schemas.xmlsoap.org/ws/2005/04/discovery";
    private readonly UdpClient _udp;
    private readonly CancellationTokenSource _cts = new();
    private readonly string _scopes;
    private readonly string _endpoint;

    public WsDiscoveryResponder(IPAddress address, CameraState state, string mac, ILogger logger)
    {
        _udp = new UdpClient(new IPEndPoint(address, 3702));
        _endpoint = $"urn:uuid:{new Guid(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(state.Serial)))}";
        var cameraMode = state.Model == DeviceModel.Crew ? " onvif://www.onvif.org/camera_mode/Multi-Camera" : "";
        _scopes = "onvif://www.onvif.org/type/video_encoder"
                  + $" onvif://www.onvif.org/mac/{mac}"
                  + $" onvif://www.onvif.org/serial/{Uri.EscapeDataString(state.Serial)}"
                  + $" onvif://www.onvif.org/hardware/{HardwarePartNumber(state.Model)}"
                  + $" onvif://www.onvif.org/name/{Uri.EscapeDataString(state.Name)}"
                  + cameraMode;
        _ = Task.Run(() => Serve(logger));
    }

    /// <summary>The part number 006 maps back to the model (005 ModelNameRegEx); Crew is an L1 in multi-camera mode.</summary>
    public static string HardwarePartNumber(DeviceModel model) => model switch
    {
        DeviceModel.L1 or DeviceModel.Crew => "810-00011-01",
        DeviceModel.S1 => "810-00014-01",
        _ => model.ToString(),
    };

    /// <summary>A MAC in the vendor range 90:e2:fc:90:00:00 - 90:e2:fc:9f:ff:ff, taken from the serial.</summary>
    public static string MacFor(string serial)
    {
        var hash = System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(serial));
        return $"90:e2:fc:{0x90 | (hash[0] & 0x0f):x2}:{hash[1]:x2}:{hash[2]:x2}";
    }

    private async Task Serve(ILogger logger)
    {
        while (!_cts.IsCancellationRequested)
        {
            UdpReceiveResult probe;
            try { probe = await _udp.ReceiveAsync(_cts.Token).ConfigureAwait(false); }
            catch (Exception) when (_cts.IsCancellationRequested) { return; }
            catch (SocketException) { continue; }
            try
            {
                var xml = XDocument.Parse(Encoding.UTF8.GetString(probe.Buffer));
                if (!xml.Descendants(Discovery + "Probe").Any()) continue;
                var messageId = xml.Descendants(Addressing + "MessageID").Single().Value;
                var reply = Encoding.UTF8.GetBytes(ProbeMatch(messageId));
                await _udp.SendAsync(reply, probe.RemoteEndPoint, _cts.Token).ConfigureAwait(false);
                logger.LogDebug("WS-Discovery probe from {Remote} answered.", probe.RemoteEndPoint);
            }
            catch (Exception ex) when (ex is System.Xml.XmlException or InvalidOperationException)
            {
                logger.LogDebug("WS-Discovery datagram from {Remote} ignored: {Error}", probe.RemoteEndPoint, ex.Message);
            }
            catch (Exception) when (_cts.IsCancellationRequested) { return; }
        }
    }

    private string ProbeMatch(string relatesTo) =>
        "<?xml version=\"1.0\" encoding=\"UTF-8\"?><e:Envelope xmlns:e=\"http://www.w3.org/2003/05/soap-envelope\" "
        + "xmlns:w=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\" xmlns:d=\"http://schemas.xmlsoap.org/ws/2005/04/discovery\" "
        + "xmlns:dn=\"http://www.onvif.org/ver10/network/wsdl\">"
        + $"<e:Header><w:MessageID>uuid:{Guid.NewGuid()}</w:MessageID><w:RelatesTo>{relatesTo}</w:RelatesTo>"
        + "<w:To>http://schemas.xmlsoap.org/ws/2004/08/addressing/role/anonymous</w:To>"
        + "<w:Action>http://schemas.xmlsoap.org/ws/2005/04/discovery/ProbeMatches</w:Action>"
        + "<d:AppSequence InstanceId=\"1\" MessageNumber=\"1\"/></e:Header><e:Body><d:ProbeMatches><d:ProbeMatch>"
        + $"<w:EndpointReference><w:Address>{_endpoint}</w:Address></w:EndpointReference><d:Types>dn:NetworkVideoTransmitter</d:Types>"
        + $"<d:Scopes>{_scopes}</d:Scopes><d:XAddrs>http://{((IPEndPoint)_udp.Client.LocalEndPoint!).Address}/onvif/device_service</d:XAddrs>"
        + "<d:MetadataVersion>1</d:MetadataVersion></d:ProbeMatch></d:ProbeMatches></e:Body></e:Envelope>";

    public void Dispose()
    {
        _cts.Cancel();
        _udp.Dispose();
    }
}
