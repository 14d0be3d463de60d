/*
 * Declares an asynchronously disposable subscription with Subscribe and ReceiveAsync, which
 * returns raw message bytes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Obrotec.Device.Client.Usb.HLink
{
    public interface IMessageBusSubscription : IAsyncDisposable
    {
        Task Subscribe(CancellationToken ct = default);
        Task<byte[]> ReceiveAsync(CancellationToken ct = default);
    }
}
