/*
 * Runs WsDiscovery against ProbeResponder, a UDP listener on a loopback address that answers each
 * probe with a reply from ProbeMatchTests.Reply. The constructor points the discovery's probe
 * address there through an environment variable. The tests cover the descriptor from one reply and
 * a repeat reply arriving as DeviceUpdate with FirstSeen kept. They also cover two cameras
 * answering one probe, and how the options and RelatesTo decide whether a reply raises
 * DeviceConnect.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using Obrotec.Device.Discovery.IP.Models;
using Obrotec.Device.Model;
using Obrotec.Device.Model.Events;

namespace Obrotec.Device.Discovery.IP.Tests;

/// <summary>
/// WsDiscovery probes a loopback address (set through its probe-address variable) where a camera responder answers.
/// </summary>
public class WsDiscoveryTests
{
    private static readonly IPAddress CameraAddress = IPAddress.Parse("127.0.60.6");
    private static readonly TimeSpan Bound = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Its MAC is outside the Obrotec range and its hardware name does not match the model pattern,
    /// so ObrotecDevicesOnly drops it.
    /// </summary>
    private const string ForeignScopes = "onvif://www.onvif.org/mac/00:11:22:33:44:55 onvif://www.onvif.org/serial/X9 onvif://www.onvif.org/hardware/OtherCam";
    private const DiscoveryOptions DefaultOptions = DiscoveryOptions.IPv4 | DiscoveryOptions.ObrotecDevicesOnly | DiscoveryOptions.LinkLocalOnly;

    public WsDiscoveryTests()
    {
        // Set in the constructor, before the test creates its WsDiscovery. The variable is
        // process-wide, and every instance sets the same value.
        Environment.SetEnvironmentVariable(WsDiscovery.PROBE_ADDRESS_VARIABLE, CameraAddress.ToString());
    }

    [Fact]
    public async Task ProbeAnsweredByCameraGivesDescriptor()
    {
        using var camera = new ProbeResponder(ProbeMatchTests.L1Scopes);
        using IDiscovery discovery = new WsDiscovery();
        var connected = new TaskCompletionSource<IDeviceDescriptor>();
        // TrySetResult keeps only the first descriptor; later events are ignored.
        discovery.DeviceConnect += (_, e) => connected.TrySetResult(e.Descriptor);

        await discovery.Start(DiscoveryOptions.IPv4 | DiscoveryOptions.ObrotecDevicesOnly, 1);
        var device = await connected.Task.WaitAsync(Bound);
        await discovery.Stop();

        Assert.Equal(CameraAddress, device.IPAddress);
        Assert.Equal("FT1234", device.Serial);
        Assert.Equal(DeviceModel.L1, device.Model);
    }

    [Fact]
    public async Task ReprobedCameraIsAnUpdateKeepingFirstSeen()
    {
        using var camera = new ProbeResponder(ProbeMatchTests.L1Scopes);
        using IDiscovery discovery = new WsDiscovery();
        var connected = new TaskCompletionSource<IpDeviceDescriptor>();
        var updated = new TaskCompletionSource<IpDeviceDescriptor>();
        discovery.DeviceConnect += (_, e) => connected.TrySetResult((IpDeviceDescriptor)e.Descriptor);
        discovery.DeviceUpdate += (_, e) => updated.TrySetResult((IpDeviceDescriptor)e.Descriptor);

        await discovery.Start(DiscoveryOptions.IPv4, 1);
        var first = await connected.Task.WaitAsync(Bound);
        // The responder answers every probe, so an update needs a later probe and its answer while
        // discovery keeps running.
        var second = await updated.Task.WaitAsync(Bound);
        // Starting a running discovery a second time must fail rather than restart it.
        await Assert.ThrowsAsync<AlreadyStartedException>(() => discovery.Start(DiscoveryOptions.IPv4, 1));

        // The same camera keeps its FirstSeen, while LastSeen moves forward with the later reply.
        Assert.Equal(first.FirstSeen, second.FirstSeen);
        Assert.True(second.LastSeen > first.LastSeen);
    }

    [Fact]
    public async Task EveryCameraAnsweringOneProbeIsReported()
    {
        using var camera = new ProbeResponder(ProbeMatchTests.L1Scopes, secondCamera: IPAddress.Parse("127.0.60.7"));
        using IDiscovery discovery = new WsDiscovery();
        var found = new System.Collections.Concurrent.ConcurrentDictionary<IPAddress, string>();
        // Keyed by address, so repeat replies overwrite entries and exactly two serials remain.
        discovery.DeviceConnect += (_, e) => found[e.Descriptor.IPAddress] = e.Descriptor.Serial;

        await discovery.Start(DiscoveryOptions.IPv4, 1);
        await camera.Answered(2).WaitAsync(Bound);
        await discovery.Stop();

        Assert.Equal(["FT1234", "FT5678"], found.Values.Order());
    }

    /// <summary>
    /// The cases cover, in order, an address that is not link-local, a foreign camera under
    /// ObrotecDevicesOnly, a RelatesTo that matches no probe, and a foreign camera with no filter,
    /// which is the only case reported.
    /// </summary>
    [Theory]
    [InlineData(ProbeMatchTests.L1Scopes, DefaultOptions, true, false)] // 127.0.60.6 is not link-local
    [InlineData(ForeignScopes, DiscoveryOptions.IPv4 | DiscoveryOptions.ObrotecDevicesOnly, true, false)]
    [InlineData(ProbeMatchTests.L1Scopes, DiscoveryOptions.IPv4, false, false)] // reply to another probe
    [InlineData(ForeignScopes, DiscoveryOptions.IPv4, true, true)]
    public async Task FilterOptionsDecideWhichRepliesAreReported(string scopes, DiscoveryOptions options, bool relatesToProbe, bool reported)
    {
        using var camera = new ProbeResponder(scopes, relatesToProbe);
        using IDiscovery discovery = new WsDiscovery();
        var connected = 0;
        discovery.DeviceConnect += (_, _) => Interlocked.Increment(ref connected);

        await discovery.Start(options, 1);
        // The first reply is handled before the second probe goes out.
        await camera.Answered(2).WaitAsync(Bound);
        await discovery.Stop();

        Assert.Equal(reported, connected > 0);
    }

    /// <summary>A camera answering WS-Discovery probes on CameraAddress:3702; a second camera, when given, answers the same probe from its own address.</summary>
    private sealed class ProbeResponder : IDisposable
    {
        /// <summary>
        /// Namespace used to find the probe's MessageID, which a matching reply echoes as
        /// RelatesTo.
        /// </summary>
        private static readonly XNamespace Addressing = "http://schemas.xmlsoap.org/ws/2004/08/addressing";
        /// <summary>
        /// Bound to port 3702, the WS-Discovery port, on the camera address as soon as the
        /// responder is created.
        /// </summary>
        private readonly UdpClient _udp = new(new IPEndPoint(CameraAddress, 3702));
        private readonly UdpClient? _second;
        private readonly CancellationTokenSource _cts = new();
        private int _answered;

        public ProbeResponder(string scopes, bool relatesToProbe = true, IPAddress? secondCamera = null)
        {
            // Port 0 lets the system pick a free port; only the source address matters for this
            // camera.
            _second = secondCamera is null ? null : new UdpClient(new IPEndPoint(secondCamera, 0));
            _ = Task.Run(async () =>
            {
                while (!_cts.IsCancellationRequested)
                {
                    // Dispose cancels _cts, which ends this pending receive and with it the loop.
                    var probe = await _udp.ReceiveAsync(_cts.Token);
                    var messageId = XDocument.Parse(Encoding.UTF8.GetString(probe.Buffer)).Descendants(Addressing + "MessageID").Single().Value;
                    // With relatesToProbe false a fresh uuid is used, so the reply belongs to no
                    // sent probe.
                    var reply = Encoding.UTF8.GetBytes(ProbeMatchTests.Reply(relatesToProbe ? messageId : $"uuid:{Guid.NewGuid()}", scopes));
                    await _udp.SendAsync(reply, probe.RemoteEndPoint, _cts.Token);
                    if (_second is not null)
                        await _second.SendAsync(Encoding.UTF8.GetBytes(ProbeMatchTests.Reply(messageId, scopes.Replace("FT1234", "FT5678"))), probe.RemoteEndPoint, _cts.Token);
                    // Counted only after all replies for this probe are sent, so Answered(n) means
                    // n probes fully answered.
                    Interlocked.Increment(ref _answered);
                }
            });
        }

        /// <summary>
        /// Polls every 50 ms with no limit of its own; callers bound it with WaitAsync.
        /// </summary>
        public async Task Answered(int count)
        {
            while (Volatile.Read(ref _answered) < count) await Task.Delay(50);
        }

        public void Dispose()
        {
            _cts.Cancel();
            _udp.Dispose();
            _second?.Dispose();
        }
    }
}
