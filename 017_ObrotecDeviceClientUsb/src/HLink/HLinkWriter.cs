/*
 * Frames HLink messages and sends them through an IUsbWriter: each message is a 16-byte header,
 * then the UTF-8 message name, then the payload, streamed as one sequence. It also sends the two
 * empty reset writes and the one-byte salute of the handshake. It reference-counts topic
 * subscriptions so the device sees one subscribe and one unsubscribe per topic. A stopwatch
 * restarts before every write, so GetTimeSinceLastWrite reports how long the link has been idle.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Obrotec.Device.Client.Usb.Exceptions;
using Obrotec.Device.Client.Usb.Extensions;
using Obrotec.Logging;
using Microsoft.Extensions.Logging;

namespace Obrotec.Device.Client.Usb.HLink
{
    internal sealed class HLinkWriter : IHLinkWriter
    {
        private readonly IHLinkConfig _config;
        private readonly ILogger<HLinkWriter> _logger;
        private readonly string _deviceId;
        private readonly IUsbWriter _usbWriter;
        private readonly bool _useIqHcpWriteFix;
        private readonly Stopwatch _lastUsbWriteWatch;
        /// <summary>
        /// Subscriber count per topic; an entry stays at zero after the last unsubscribe instead of
        /// being removed.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, int> _subscriptions = new();

        public HLinkWriter(IHLinkConfig config, string deviceId, IUsbWriter usbWriter, bool useIqHcpWriteFix)
        {
            _config = config;
            _logger = LogFactory.CreateLogger<HLinkWriter>();
            _deviceId = deviceId;
            _usbWriter = usbWriter;
            _useIqHcpWriteFix = useIqHcpWriteFix;
            _lastUsbWriteWatch = Stopwatch.StartNew();
        }

        public long GetTimeSinceLastWrite() => _lastUsbWriteWatch.ElapsedMilliseconds;

        public void SendReset()
        {
            // Two zero-length writes; the watch restarts before each one, and both run before
            // either result is checked.
            _lastUsbWriteWatch.Restart();
            var resetResult = _usbWriter.Write(Array.Empty<byte>(), _config.SaluteWriteTimeout);
            _lastUsbWriteWatch.Restart();
            var flushResult = _usbWriter.Write(Array.Empty<byte>(), _config.SaluteWriteTimeout);
            // The error code is the reset's when it has one, else the flush's; both results appear
            // in the message only when their error codes differ.
            if (!resetResult.Success || !flushResult.Success)
                throw new UsbHandshakeException(
                    resetResult.Error == flushResult.Error
                        ? $"HLink device '{_deviceId}' reset failed. {resetResult}."
                        : $"HLink device '{_deviceId}' reset failed. {resetResult}, {flushResult}.",
                    resetResult.Error == UsbErrorCode.None ? flushResult.Error : resetResult.Error);
        }

        public void SendSalute()
        {
            _lastUsbWriteWatch.Restart();
            var saluteResult = _usbWriter.Write(new byte[1], _config.SaluteWriteTimeout);
            if (!saluteResult.Success)
                throw new UsbHandshakeException($"HLink device '{_deviceId}' salute failed. {saluteResult}.",
                    saluteResult.Error);
        }

        public void SendSubscribe(string topic, CancellationToken ct)
        {
            // Only the first subscriber sends hlink-mb-subscribe: subscribing twice to a topic
            // sends one message and leaves the count at 2.
            if (_subscriptions.TryAdd(topic, 0) || _subscriptions[topic] == 0)
            {
                _logger.LogTrace("{DeviceId}: subscribing to {Topic}.", _deviceId, topic);
                using var payload = new MemoryStream(Encoding.UTF8.GetBytes(topic));
                Write("hlink-mb-subscribe", payload, ct);
            }

            _subscriptions[topic]++;
            _logger.LogTrace("'{Topic}' has {SubCount} subscribers.", topic, _subscriptions[topic]);
        }

        public void SendUnsubscribe(string topic, CancellationToken ct)
        {
            if (!_subscriptions.TryGetValue(topic, out var subCount) || subCount == 0)
            {
                _logger.LogInformation("{DeviceId}: '{Topic}' unsubscribe aborted. No active subscriptions.",
                    _deviceId, topic);
                return;
            }

            // The message goes out only when the count drops from 1 to 0; if the write throws, it
            // does so before the decrement, so the count stays unchanged.
            if (subCount == 1)
            {
                _logger.LogTrace("{DeviceId}: Unsubscribing from {Topic}.", _deviceId, topic);
                using var payload = new MemoryStream(Encoding.UTF8.GetBytes(topic));
                Write("hlink-mb-unsubscribe", payload, ct);
            }

            _subscriptions[topic]--;
            _logger.LogTrace("'{Topic}' has {SubCount} subscribers.", topic, _subscriptions[topic]);
        }

        public void Write(string messageName, Stream payload, CancellationToken ct)
        {
            // The length must be known up front because the header records payload.Length.
            if (!payload.CanSeek) throw new ArgumentException("The HLink protocol does not support streams of unknown length.", nameof(payload));

            var messageNameBytes = Encoding.UTF8.GetBytes(messageName);
            var header = new HLinkHeader(messageNameBytes.Length, payload.Length);

            // packaging the request data into memory stream
            using var headerStream = new MemoryStream(16 + messageNameBytes.Length); // header size + message name length
            // Only the first 16 bytes of the header are copied; the capacity given above assumes
            // that size.
            headerStream.Write(header.ToBytes(), 0, 16);
            headerStream.Write(messageNameBytes, 0, messageNameBytes.Length);

            // The false argument fills the slot where MessagePackHelper passes its
            // closeSourceStream flag; the caller keeps ownership of payload.
            using var hlinkStream = new Helpers.MultiStream(false, headerStream, payload);
            _lastUsbWriteWatch.Restart();
            _usbWriter.Write(hlinkStream, _useIqHcpWriteFix, _logger, ct);
        }

        public void Dispose()
        {
            // Also disposes the USB writer passed in, so that writer must not be used after this.
            _usbWriter.Dispose();
        }
    }
}
