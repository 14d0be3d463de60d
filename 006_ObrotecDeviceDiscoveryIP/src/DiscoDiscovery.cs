using Obrotec.Device.Discovery.IP.Models;
using Obrotec.Logging;
using MessagePack;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Obrotec.Device.Discovery.IP
{
  /// <summary>
  /// This disco discovery uses UDP port 50124/ff02::4dd1 multicast to locate Obrotec IP cameras on a network.
  /// The multicast is send as ff02::4dd1 IPv6 on port 50124 UDP, the camera will send a unicast response message
  /// back to the discovery client. The discovery client listens to UDP port 42105 for the responses.
  /// </summary>
  public sealed class DiscoDiscovery :
    Discovery
  {
    private const int DISCO_DISCOVERY_PORT = 50124;
    private const int DISCO_CLIENT_PORT = 42105;
    private static readonly IPAddress DISCO_MULTICAST_IPV6 = IPAddress.Parse("ff02::4dd1");
    private const int UDP_RX_TIMEOUT = 500;

    private DiscoDiscovery() : base(typeof(DiscoDiscovery))
    { }

    /// <summary>
    /// UDP discovery using DiscoveryOptions.Default.
    /// </summary>
    /// <param name="loggerFactory">A logger factory instance. Obrotec Logging library will set up a default one if not specified.</param>
    public DiscoDiscovery(ILoggerFactory loggerFactory = null) : this()
    {
      if (loggerFactory != null)
      {
        LogFactory.Initialize(loggerFactory);
      }
      _logger = LogFactory.CreateLogger<DiscoDiscovery>();
    }

    protected override async Task DiscoverAsync(int reprobeAfterSeconds, DiscoveryOptions discoveryOptions)
    {
      // IPv4 is rejected outright rather than ignored, and IPv6 is forced on below so endpoints
      // are always enumerated for it.
      if (discoveryOptions.HasFlag(DiscoveryOptions.IPv4))
      {
        throw new ArgumentException("Disco discovery does not support IPv4.", nameof(discoveryOptions));
      }
      discoveryOptions |= DiscoveryOptions.IPv6; // Always IPv6
      while ((Cts is not null) && !Cts.IsCancellationRequested)
      {
        if (!IsSuspended)
        {
          // Only IPv6 discovery supported.
          // To avoid multiple threads to read the following UDP port (AsyncUdpReceive) we instantiate the
          // UDP client for reception here instead of using AsyncUdpReceive in the loop below.
          using var receiveClient = new UdpClient(DISCO_CLIENT_PORT, AddressFamily.InterNetworkV6);

          var endPoints = DiscoveryEndPoint.EnumerateForAllNetworkInterfaces(_logger, ProbeIdSeed, discoveryOptions);

          _logger.LogDebug("Listening for discovery probe response on port {Port}.", DISCO_CLIENT_PORT);
          using var udpReceiveCts = CancellationTokenSource.CreateLinkedTokenSource(Cts.Token);

          // The whole reply window is capped at 500 ms per round, independent of how many
          // endpoints were probed.
          udpReceiveCts.CancelAfter(UDP_RX_TIMEOUT);

          // The receive sequence is built before the probes go out, but it only starts reading
          // when enumerated after the sends complete; the socket is already bound, so early
          // replies are buffered.
          var udpReceiveResults = AsyncUdpReceive(receiveClient, endPoints, udpReceiveCts.Token)
            .WithCancellation(udpReceiveCts.Token);
          _logger.LogDebug("Sending Disco discovery probe on {IpAddressCount} endpoints: {IpAddressList}.",
            endPoints.Count,
            string.Join(", ", endPoints.Select(e => e.Address)));

          await Task
            .WhenAll(endPoints.Select(endPoint => PerEndpointProbe(endPoint)))
            .ConfigureAwait(false);

          await foreach (var receiveResult in udpReceiveResults)
          {
            ProcessResponse(receiveResult);
          }
        }

        // Zero means probe once; any other value waits that many seconds, e.g. 30 gives 30000 ms.
        if (reprobeAfterSeconds == 0) { break; }

        try
        {
          await Task.Delay(reprobeAfterSeconds * 1000, Cts.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        { }
      }

      async Task PerEndpointProbe(DiscoveryEndPoint endPoint)
      {
        try
        {
          using var multicastClient = endPoint.CreateUdpClient();

          var probeMessage = CreateProbeMessage(endPoint.ProbeMessageId);

          var ipEndPoint = new IPEndPoint(DISCO_MULTICAST_IPV6, DISCO_DISCOVERY_PORT);
          await multicastClient
            .SendAsync(probeMessage, probeMessage.Length, ipEndPoint)
            .ConfigureAwait(false);

          // Probe successful
          RunOnceClear(endPoint.Address, "DiscoProbeFailed");
        }
        catch (Exception ex)
        {
          // Logged once per address until a probe there succeeds, to avoid a warning every round.
          RunOnceThenIgnore(() => _logger.LogWarning(
            "Disco discovery probe failed on '{NetworkAdapter}' ({IpAddress}). {ErrorType}: {ErrorMessage}",
            endPoint.AdapterName, endPoint.Address, ex.GetType().Name, ex.Message),
            endPoint.Address, "DiscoProbeFailed");
        }
      }
    }

    private static byte[] CreateProbeMessage(Guid messageId)
    {
      // An empty message ID is refused even though the serialized request does not include it.
      if (Guid.Empty == messageId)
      {
        throw new ArgumentException("Empty probe message ID not supported.", nameof(messageId));
      }
      var msg = new DiscoRequest
      {
        Protocol = 1,
        Port = DISCO_CLIENT_PORT,
        Serial = string.Empty
      };
      var data = MessagePackSerializer.Serialize(msg);
      return data;
    }

    private static async IAsyncEnumerable<UdpReceiveResult> AsyncUdpReceive(UdpClient client, IList<DiscoveryEndPoint> endPoints, [EnumeratorCancellation] CancellationToken ct = default)
    {
      // The socket-level timeout bounds each blocking Receive, so a worker thread never outlives a
      // quiet network by more than this; the token alone cannot interrupt Receive.
      client.Client.ReceiveTimeout = UDP_RX_TIMEOUT;
      // Replies are read until the reply window of the round ends, however many devices answer.
      while (!ct.IsCancellationRequested)
      {
        // A short receive timeout is configured for the UDP client, in case nothing arrives.
        UdpReceiveResult receiveResult;
        receiveResult = await
          Task.Factory.StartNew(() => SyncUdpReceive(client), ct)
          .ConfigureAwait(false);

        yield return receiveResult;
      }
    }

    private static UdpReceiveResult SyncUdpReceive(UdpClient client)
    {
      var ip = new IPEndPoint(IPAddress.IPv6Any, DISCO_CLIENT_PORT);
      byte[] buffer;
      try
      {
        buffer = client.Receive(ref ip);
      }
      catch (SocketException)
      {
        // Expected on some platforms when the receive timeout is reached with no responses.
        buffer = Array.Empty<byte>();
      }
      // A timed-out receive yields an empty buffer, which ProcessResponse skips rather than
      // treating as a device.
      return new UdpReceiveResult(buffer, ip);
    }

    private void ProcessResponse(UdpReceiveResult receiveResult)
    {
      try
      {
        if (receiveResult.Buffer is { Length: > 0 })
        {
          var data = MessagePackSerializer.Deserialize<DiscoResponse>(receiveResult.Buffer);
          var dd = IpDeviceDescriptor.FromDiscoResponse(receiveResult.RemoteEndPoint.Address, data);
          // Descriptors carrying IPAddress.None are dropped instead of being reported as
          // discovered.
          if (!dd.IPAddress.Equals(IPAddress.None))
          {
            HandleDiscoveredDevice(dd);
          }
        }
      }
      catch (Exception ex)
      {
        _logger.LogWarning(
          "Disco discovery probe response processing, on port {Port}, failed. {ErrorType}: {ErrorMessage}",
          DISCO_CLIENT_PORT, ex.GetType().Name, ex.Message);
      }
    }

    public override void Dispose()
    {
      if (IsRunning())
      {
        ((IDiscovery)this).Stop().GetAwaiter().GetResult();
      }
    }
  }
}
