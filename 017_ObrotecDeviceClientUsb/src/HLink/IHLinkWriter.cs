/*
 * Declares a disposable writer that sends reset, salute, topic subscribe and unsubscribe, and
 * named messages with stream payloads, and reports the time since its last write.
 */
using System;
using System.IO;
using System.Threading;

namespace Obrotec.Device.Client.Usb.HLink
{
    public interface IHLinkWriter : IDisposable
    {
        void SendReset();
        void SendSalute();

        void SendSubscribe(string topic, CancellationToken ct);

        void SendUnsubscribe(string topic, CancellationToken ct);

        void Write(string messageName, Stream payload, CancellationToken ct);

        long GetTimeSinceLastWrite();
    }
}
