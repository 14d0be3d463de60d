using Obrotec.Device.Model;

namespace Obrotec.Device.Proxy.Usb.Discovery;

public sealed partial class UsbDiscoveryGrpcClient
{
    /// <summary>
    /// Follows the server's connect and disconnect streams. When the connect stream ends (server
    /// gone or restarted) every known device is reported disconnected and the streams are opened
    /// again, until cancelled.
    /// </summary>
    private async Task DiscoverAsync(SdkSession session, CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            using var streamsCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            _deviceConnectedTask = SubscribeDeviceConnectedStream(session, streamsCts.Token);
            _deviceDisconnectedTask = SubscribeDeviceDisconnectedStream(session, streamsCts.Token);

            await _connectedStreamEnded.WaitAsync(ct).ConfigureAwait(false);

            await streamsCts.CancelAsync().ConfigureAwait(false);
            await _deviceDisconnectedTask.ConfigureAwait(false);

            DisconnectDevices(_connectedDevices.Values.ToArray());

            await Task.Delay(1000, ct).ConfigureAwait(false);
        }
    }
}
