/*
 * Declares a disposable reader that raises events when a salute or a message arrives, with a
 * cancellable read loop and flush.
 */
using System;
using System.Threading;

namespace Obrotec.Device.Client.Usb.HLink
{
    public interface IHLinkReader : IDisposable
    {
        event EventHandler<EventArgs> SaluteReceived;
        event EventHandler<DataReceivedEventArgs> MessageReceived;
        void Flush(CancellationToken ct);
        void ReadLoop(CancellationToken ct);
        long GetTimeSinceLastHeader();
    }
}
