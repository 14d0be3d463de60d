/*
 * Delivers messages for one message-bus topic from a transport event into a bounded channel that
 * ReceiveAsync drains. Subscribe attaches the event handler and, when told to handle the
 * subscription itself, asks the transport to subscribe once. DisposeAsync detaches the handler,
 * completes the channel, cancels pending reads and unsubscribes if it had subscribed. A linked
 * token source ties all of this to the owner's token, so cancelling the owner stops both delivery
 * and reads.
 */
using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Obrotec.Device.Model;
using Obrotec.Device.Model.Extensions;
using Obrotec.Logging;
using Microsoft.Extensions.Logging;

namespace Obrotec.Device.Client.Usb.HLink
{
    internal sealed class MessageBusSubscription : IAsyncDisposable, IMessageBusSubscription
    {
        private readonly ILogger<MessageBusSubscription> _logger;
        private readonly ISubscribableTransport _transport;
        private readonly SdkSession _session;
        private readonly string _deviceId;
        private readonly string _topic;
        private readonly bool _handleSubInternally;
        private readonly Channel<HLinkBuffer> _channel;
        private readonly CancellationTokenSource _cts;
        private bool _subscribed;
        private bool _disposed;

        public MessageBusSubscription(
            ISubscribableTransport subscribableTransport,
            SdkSession session,
            string deviceId,
            string topic,
            bool handleSubInternally,
            CancellationToken ownerCt)
        {
            _logger = LogFactory.CreateLogger<MessageBusSubscription>();
            _transport = subscribableTransport;
            _session = session;
            _deviceId = deviceId;
            _topic = topic;
            _handleSubInternally = handleSubInternally;
            // Holds at most five unread messages; when a sixth arrives the oldest is dropped, so a
            // slow reader loses old messages instead of stalling the sender.
            _channel = Channel.CreateBounded<HLinkBuffer>(new BoundedChannelOptions(5)
            {
                SingleWriter = true,
                SingleReader = false,
                AllowSynchronousContinuations = false,
                FullMode = BoundedChannelFullMode.DropOldest
            });
            _cts = CancellationTokenSource.CreateLinkedTokenSource(ownerCt);
            _logger.LogTrace("MessageBusSubscription created for topic '{Topic}'.", _topic);
        }

        public async Task Subscribe(CancellationToken ct)
        {
            // Attached before the transport subscribe, so any message raised once that subscribe
            // completes reaches the handler.
            _transport.MessageReceived += OnDataReceived;
            
            if (_handleSubInternally && !_subscribed)
            {
                await _transport.Subscribe(_session, _topic, ct).ConfigureAwait(false);
                _subscribed = true;
            }
        }

        /// <summary>
        /// As an async void event handler it has no caller to receive errors, so each exception is
        /// caught inside.
        /// </summary>
        private async void OnDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (_cts.IsCancellationRequested)
                return;

            // Messages whose name is not exactly this topic string are dropped.
            if (e.Buffer.MessageName != _topic)
            {
                _logger.LogTrace("Discarding message, not mine: {MessageName}.", e.Buffer.MessageName);
                return;
            }
            
            try
            {
                // With DropOldest the write never waits for room; it fails only after the channel
                // is completed or the token is cancelled.
                await _channel.Writer.WriteAsync(e.Buffer, _cts.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) {}
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "OnDataReceived failed for topic '{Topic}'.", _topic);
            }
        }

        public async Task<byte[]> ReceiveAsync(CancellationToken ct = default)
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token, ct);
            var receivedMessage = await _channel.Reader.ReadAsync(cts.Token).ConfigureAwait(false);
            _logger.LogTrace("ReceiveAsync topic '{Topic}' {ReceiveState}.",
                _topic, cts.IsCancellationRequested ? "canceled" : "completed");
            // A null message yields an empty array rather than null.
            return receivedMessage?.Payload ?? Array.Empty<byte>();
        }

        public async ValueTask DisposeAsync()
        {
            if (_disposed) return;
            _disposed = true;
            
            // Detached first so that no new messages race with completing the channel.
            _transport.MessageReceived -= OnDataReceived;
            
            try
            {
                _channel.Writer.Complete();
                // Cancelling wakes any ReceiveAsync still waiting, which then throws
                // OperationCanceledException.
                await _cts.CancelAsync().ConfigureAwait(false);
                // Uses CancellationToken.None because _cts was just cancelled and would abort the
                // unsubscribe.
                if (_handleSubInternally && _subscribed)
                    await _transport.Unsubscribe(_session, _topic, CancellationToken.None).ConfigureAwait(false);
            }
            catch (OperationCanceledException) { }
            catch (Exception e)
            {
                _logger.LogWarning("DisposeAsync failed for device '{DeviceId}' topic '{Topic}'. {ErrorType}: {ErrorMessage} {SessionInfo}",
                    _deviceId, _topic, e.GetType().Name, e.Message, _session.GetSessionInfo());
            }
            finally
            {
                _cts.Dispose();
            }
        }
    }
}
