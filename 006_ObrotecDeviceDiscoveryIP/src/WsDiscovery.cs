/*
 * Finds devices with WS-Discovery. Each cycle sends a SOAP Probe over UDP port 3702 from the
 * endpoints enumerated for the machine's interfaces, or from the single address named by an
 * environment variable, and reads replies until 500 ms pass with none. A reply is kept only if it
 * relates to the probe's message ID and carries scopes. Link-local and maker filters then decide
 * which devices reach DiscoveryLifecycle, whose callbacks raise the connect and update events.
 * Start runs DiscoverAsync under that lifecycle, which probes again every reprobeAfterSeconds
 * until stopped. The lifecycle's RunOnce filter keeps repeated warnings and debug lines to one per
 * address and reason.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Obrotec.Device.Discovery.IP.Extensions;
using Obrotec.Device.Discovery.IP.Models;
using Obrotec.Device.Model;
using Obrotec.Device.Model.Events;
using Obrotec.Logging;
using Microsoft.Extensions.Logging;

namespace Obrotec.Device.Discovery.IP;

public sealed class WsDiscovery : IDiscovery
{
    /// <summary>
    /// These are the standard WS-Discovery multicast groups; the endpoint's address family picks
    /// which one a probe is sent to.
    /// </summary>
    private static readonly IPAddress WS_MULTICAST_IPV4 = IPAddress.Parse("239.255.255.250");
    private static readonly IPAddress WS_MULTICAST_IPV6 = IPAddress.Parse("FF05::C");

    /// <summary>
    /// Environment variable naming one address on this machine (e.g. 127.0.0.2). When set, probes go from that address to
    /// that address instead of to the multicast group from every adapter.
    /// </summary>
    public const string PROBE_ADDRESS_VARIABLE = "OBROTEC_WSDISCOVERY_PROBE_ADDRESS";
    /// <summary>
    /// Null when the environment variable is unset or empty. Otherwise Probe sends to this address
    /// instead of a multicast group, and DiscoverAsync uses one endpoint bound to it.
    /// </summary>
    private readonly IPAddress _probeAddress;

    private readonly DiscoveryLifecycle _lifecycle;
    private readonly ILogger<WsDiscovery> _logger;

    /// <summary>
    /// While true, DiscoverAsync skips probing but keeps cycling on its reprobe timer, so Resume
    /// takes effect at the next tick.
    /// </summary>
    [Obsolete("Property will be removed in SDK version 3.")]
    public bool IsSuspended { get; private set; }

    public WsDiscovery(ILoggerFactory loggerFactory = null)
    {
        if (loggerFactory is not null)
        {
            // The factory is handed to LogFactory before CreateLogger, so this class's logger
            // comes from it; without a factory, LogFactory's existing setup is used.
            LogFactory.Initialize(loggerFactory);
        }
        _logger = LogFactory.CreateLogger<WsDiscovery>();
        _lifecycle = new DiscoveryLifecycle("WsDiscovery", _logger);
        var probeAddress = Environment.GetEnvironmentVariable(PROBE_ADDRESS_VARIABLE);
        // IPAddress.Parse throws a FormatException for an unparsable value, so a bad variable
        // makes the constructor fail.
        _probeAddress = string.IsNullOrEmpty(probeAddress) ? null : IPAddress.Parse(probeAddress);
    }

    public Task Start(
        DiscoveryOptions discoveryOptions,
        int reprobeAfterSeconds)
    {
        // Validation runs before the lifecycle starts, so a bad interval throws to the caller at
        // once instead of faulting the returned task.
        ValidateDiscoveryAttributes(reprobeAfterSeconds);
        return _lifecycle.Start(ct => DiscoverAsync(reprobeAfterSeconds, discoveryOptions, ct));
    }

    private static void ValidateDiscoveryAttributes(int reprobeAfterSeconds)
    {
        // With 0 or less, CancelAfter would end each cycle at once and probing would repeat
        // without pause.
        if (reprobeAfterSeconds < 1)
        {
            throw new ArgumentException("Reprobe after seconds must be greater than 0.", nameof(reprobeAfterSeconds));
        }
    }

    private async Task DiscoverAsync(
        int reprobeAfterSeconds,
        DiscoveryOptions discoveryOptions,
        CancellationToken ct)
    {
        // Holds the last endpoint count, so the endpoint list is logged only when the count
        // changes: 0 to 3 on the first cycle, then again only if it becomes, say, 2 or 4. A change
        // of addresses that keeps the same count is not logged.
        var endpointCount = 0;
        while (!ct.IsCancellationRequested)
        {
            // A new linked source is made each cycle. It cancels when the run token does or after
            // the interval, e.g. 10 s gives CancelAfter(10000), and it is disposed at the end of
            // the iteration.
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            linkedCts.CancelAfter(reprobeAfterSeconds * 1000);

            if (!IsSuspended)
            {
                // Endpoints are enumerated anew each cycle. With the override address set, the
                // single endpoint is named after the variable.
                var endPoints = _probeAddress is null
                    ? DiscoveryEndPoint.EnumerateForAllNetworkInterfaces(_logger, _lifecycle.ProbeIdSeed, discoveryOptions)
                    : [new DiscoveryEndPoint(PROBE_ADDRESS_VARIABLE, _probeAddress, _lifecycle.ProbeIdSeed)];
                if (endpointCount != endPoints.Count)
                {
                    _logger.LogInformation(
                        "Sending WS-Discovery probes on {IpAddressCount} endpoints: {IpAddressList}.",
                        endPoints.Count,
                        string.Join(", ", endPoints.Select(e => e.Address)));
                    endpointCount = endPoints.Count;
                }

                // All endpoints are probed in parallel. The probe gets the linked token and device
                // handling gets the run token, so a reprobe tick ends receiving without cancelling
                // work on devices already found.
                await Task.WhenAll(endPoints
                    .Select(endPoint => PerEndpointDiscover(endPoint, discoveryOptions, ct, linkedCts.Token)))
                    .ConfigureAwait(false);
            }

            // Idle until the next reprobe tick OR an external cancellation. Both
            // surface as OperationCanceledException; we cycle regardless.
            try
            {
                // int.MaxValue ms is in effect forever, so only the linked token ends the wait. If
                // probing outlasted the interval, the token is already cancelled and the next
                // cycle starts at once.
                await Task.Delay(int.MaxValue, linkedCts.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Idle period ended.
            }
        }
    }

    /// <summary>
    /// Probes one endpoint and filters each reply in turn. Null or address-less descriptors are
    /// skipped, the unknown-model warning is logged once per device IP, and the link-local and
    /// maker filters decide whether the device is passed on.
    /// </summary>
    private async Task PerEndpointDiscover(
        DiscoveryEndPoint endPoint,
        DiscoveryOptions discoveryOptions,
        CancellationToken runCt,
        CancellationToken probeCt)
    {
        try
        {
            await foreach (var probeResponse in Probe(endPoint, probeCt).ConfigureAwait(false))
            {
                var device = ProcessResponse(probeResponse, endPoint.ProbeMessageId);

                // Null comes from empty replies, replies to another probe, and replies without
                // scoped matches.
                if (device == null || device.IPAddress.Equals(IPAddress.None)) continue;

                // A Obrotec device with an unrecognised model is warned about once per IP. It still
                // goes through the filters below and can be reported.
                if (((device.Manufacturer == Manufacturer.Obrotec)
                        || device.DisplayName.Contains("Obrotec", StringComparison.OrdinalIgnoreCase))
                    && device.Model == DeviceModel.Unknown)
                {
                    _lifecycle.RunOnce.RunOnceThenIgnore(() =>
                    {
                        // Scope values are parsed inside the action, so the work is done only when
                        // the warning is actually logged.
                        var model = IpDeviceDescriptor.ParseOnvifScopeValue(_logger, device.Scopes, "hardware");
                        var name = IpDeviceDescriptor.ParseOnvifScopeValue(_logger, device.Scopes, "name");
                        var displayName = IpDeviceDescriptor.ParseOnvifScopeValue(_logger, device.Scopes, "display_name");
                        _logger.LogWarning(
                            "Unknown Obrotec device found. MAC={MacAddress}, Serial={Serial}, Model='{Model}', Name='{Name}', DisplayName='{DisplayName}'.",
                            device.MacAddress, device.Serial, model, name, displayName);
                    }, device.IPAddress, "UnknownObrotecDevice");
                }

                // The link-local check comes first, so a non-link-local Obrotec device is dropped
                // too. Both filters share one key, so one debug line per device IP covers either
                // reason.
                if (discoveryOptions.HasFlag(DiscoveryOptions.LinkLocalOnly)
                    && !device.IPAddress.IsLinkLocal())
                {
                    _lifecycle.RunOnce.RunOnceThenIgnore(
                        () => _logger.LogDebug("Non-LinkLocal device ignored. IP={IpAddress}.", device.IPAddress),
                        device.IPAddress,
                        "NonLinkLocalOrObrotec");
                }
                else if (discoveryOptions.HasFlag(DiscoveryOptions.ObrotecDevicesOnly)
                         && device.Manufacturer != Manufacturer.Obrotec)
                {
                    _lifecycle.RunOnce.RunOnceThenIgnore(
                        () => _logger.LogDebug("Non-Obrotec device ignored. IP={IpAddress}.", device.IPAddress),
                        device.IPAddress,
                        "NonLinkLocalOrObrotec");
                }
                else
                {
                    // These keys are stored under the endpoint's own address, so clearing them
                    // lets a later probe failure on this endpoint be warned about again.
                    _lifecycle.RunOnce.RemoveFromIgnoreList(endPoint.Address, "NonLinkLocalOrObrotec");
                    _lifecycle.RunOnce.RemoveFromIgnoreList(endPoint.Address, "WsDiscoveryProbeFailed");
                    HandleDiscoveredDevice(device, runCt);
                }
            }
        }
        catch (SocketException)
        {
        }
        catch (OperationCanceledException)
        {
            // Reprobe tick or external stop.
        }
        catch (Exception e)
        {
            // Any other failure is warned about once per endpoint address, until a device reported
            // through that endpoint clears the key.
            _lifecycle.RunOnce.RunOnceThenIgnore(
                () => _logger.LogWarning(
                    "WS-Discovery probe failed on '{NetworkAdapter}' ({IpAddress}). {ErrorType}: {ErrorMessage}",
                    endPoint.AdapterName, endPoint.Address, e.GetType().Name, e.Message),
                endPoint.Address,
                "WsDiscoveryProbeFailed");
        }
    }

    /// <summary>
    /// Sends one probe and yields each reply datagram. Enumeration ends at the first empty result,
    /// which stands for a receive timeout or a socket error.
    /// </summary>
    private async IAsyncEnumerable<UdpReceiveResult> Probe(
        DiscoveryEndPoint endPoint,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct)
    {
        using var client = endPoint.CreateUdpClient();
        var probeMessage = CreateProbeMessage(endPoint.ProbeMessageId);
        var remoteEndPoint =
            new IPEndPoint(_probeAddress ?? (endPoint.Address.AddressFamily == AddressFamily.InterNetworkV6
                ? WS_MULTICAST_IPV6
                : WS_MULTICAST_IPV4), 3702);
        await client.SendAsync(probeMessage, probeMessage.Length, remoteEndPoint).ConfigureAwait(false);
        // Datagrams are read until 500 ms pass without one, so every device that answers the probe
        // on this socket is seen.
        UdpReceiveResult reply;
        while ((reply = await AsyncUdpReceive(client, 500, ct).ConfigureAwait(false)).Buffer.Length > 0)
        {
            yield return reply;
        }
    }

    private static async Task<UdpReceiveResult> AsyncUdpReceive(UdpClient client, int receiveTimeout, CancellationToken ct)
    {
        // The timeout is set on the socket itself, so the blocking Receive below ends by throwing
        // after 500 ms with no datagram. The token passed to StartNew only stops the task from
        // starting; a Receive already running still ends by this timeout.
        client.Client.ReceiveTimeout = receiveTimeout;
        return await Task.Factory.StartNew(() => SyncUdpReceive(client), ct).ConfigureAwait(false);
    }

    // Translates a socket ReceiveTimeout in the background thread into an empty
    // result, which ProcessResponse ignores.
    private static UdpReceiveResult SyncUdpReceive(UdpClient client)
    {
        // Receive overwrites this with the sender's endpoint. On a failed receive, the placeholder
        // Any:3702 is returned with the empty buffer.
        var remoteEndPoint = new IPEndPoint(IPAddress.Any, 3702);
        byte[] datagram;
        try
        {
            datagram = client.Receive(ref remoteEndPoint);
        }
        catch (SocketException)
        {
            datagram = [];
        }
        return new UdpReceiveResult(datagram, remoteEndPoint);
    }

    private static byte[] CreateProbeMessage(Guid messageId)
    {
        // An empty ID is refused because IsFromProbeMessage matches replies to their probe through
        // this ID.
        if (messageId == Guid.Empty)
        {
            throw new ArgumentException("Empty probe message ID not supported.", nameof(messageId));
        }
        // The probe asks for ONVIF NetworkVideoTransmitter types and puts the ID in the header as
        // uuid: followed by the Guid's default hyphenated form.
        return Encoding.UTF8.GetBytes(
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
            + $"<e:Envelope xmlns:e=\"http://www.w3.org/2003/05/soap-envelope\" " +
              $"xmlns:w=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\" " +
              $"xmlns:d=\"http://schemas.xmlsoap.org/ws/2005/04/discovery\" " +
              $"xmlns:tds=\"https://www.onvif.org/ver10/device/wsdl/devicemgmt.wsdl\" " +
              $"xmlns:dn=\"http://www.onvif.org/ver10/network/wsdl\">" +
              $"<e:Header>" +
              $"<w:MessageID>uuid:{messageId}</w:MessageID>" +
              $"<w:To>urn:schemas-xmlsoap-org:ws:2005:04:discovery</w:To>" +
              $"<w:Action>http://schemas.xmlsoap.org/ws/2005/04/discovery/Probe</w:Action>" +
              $"</e:Header>" +
              $"<e:Body>" +
              $"<d:Probe>" +
              $"<d:Types>dn:NetworkVideoTransmitter</d:Types>" +
              $"</d:Probe>" +
              $"</e:Body>" +
              $"</e:Envelope>"
            );
    }

    private IpDeviceDescriptor ProcessResponse(UdpReceiveResult response, Guid messageId)
    {
            // An empty datagram means the per-endpoint Receive timed out
            // without a reply.
            if (response.Buffer is null || response.Buffer.Length == 0)
            {
                return null;
            }

            // The bytes are decoded as UTF-8 whatever encoding the reply declares.
            var probeResponse = DeserializeResponse(Encoding.UTF8.GetString(response.Buffer));
            if (probeResponse is not null
                && IsFromProbeMessage(messageId, probeResponse)
                && probeResponse.Body is not null
                && probeResponse.Body.ProbeMatches is not null
                && probeResponse.Body.ProbeMatches.Any(p => !string.IsNullOrEmpty(p.Scopes)))
            {
                // Only the first probe match with non-empty scopes is used, and the sender's
                // address becomes the device address. A reply whose matches all lack scopes gives
                // null.
                return IpDeviceDescriptor.FromProbeMatch(response.RemoteEndPoint.Address, probeResponse.Body.ProbeMatches.First(p => !string.IsNullOrEmpty(p.Scopes)), _logger);
            }
            return null;
    }

    private static XmlProbeReponse DeserializeResponse(string xml)
    {
        return WsDiscoveryResponseParser.Parse(xml);
    }

    private static bool IsFromProbeMessage(Guid messageId, XmlProbeReponse response)
    {
        // RelatesTo is checked by substring against the hyphenated Guid, so a value such as
        // uuid:<guid> matches. A missing header or RelatesTo gives false.
        return response.Header?.RelatesTo?.Contains(messageId.ToString()) == true;
    }

    private void HandleDiscoveredDevice(IpDeviceDescriptor device, CancellationToken ct)
    {
        // The lifecycle chooses which callback runs, each with the stored device. The first raises
        // DeviceConnect and DeviceFound; the second raises DeviceUpdate and DeviceUpdated.
        _lifecycle.HandleDiscoveredDevice(
            device,
            stored =>
            {
                DeviceConnect?.Invoke(this, new DeviceConnectionEventArgs(stored));
                DeviceFound?.Invoke(this, stored);
            },
            stored =>
            {
                DeviceUpdate?.Invoke(this, new DeviceConnectionEventArgs(stored));
                DeviceUpdated?.Invoke(this, stored);
            },
            ct);
    }

    [Obsolete("Use Stop() instead. Method will be removed in SDK version 3.")]
    public void Suspend()
    {
        // This does not stop the lifecycle: the loop keeps running, and only the probing step is
        // skipped.
        if (!IsSuspended)
        {
            IsSuspended = true;
            _logger.LogDebug("WsDiscovery suspended.");
        }
    }

    [Obsolete("Use Start() instead. Method will be removed in SDK version 3.")]
    public void Resume()
    {
        if (IsSuspended)
        {
            IsSuspended = false;
            _logger.LogDebug("WsDiscovery resumed.");
        }
    }

    /// <summary>
    /// This is an explicit interface member, so Stop can be called only through an IDiscovery
    /// reference.
    /// </summary>
    Task IDiscovery.Stop() => _lifecycle.Stop();

    public event EventHandler<DeviceConnectionEventArgs> DeviceConnect;
    public event EventHandler<DeviceConnectionEventArgs> DeviceUpdate;

    private EventHandler<IDiscoveredDevice> DeviceFound;
    private EventHandler<IDiscoveredDevice> DeviceUpdated;

    public void Dispose() => _lifecycle.Dispose();
}
