/*
 * Declares a transport whose subscriptions are keyed by session and message name, and which raises
 * MessageReceived with DataReceivedEventArgs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Obrotec.Device.Model;

namespace Obrotec.Device.Client.Usb.HLink
{
    public interface ISubscribableTransport
    {
        event EventHandler<DataReceivedEventArgs> MessageReceived;

        Task Subscribe(SdkSession session, string messageName, CancellationToken ct);

        Task Unsubscribe(SdkSession session, string messageName, CancellationToken ct);
    }
}
