/*
 * Declares a disposable transport in which every operation takes an SdkSession. It covers
 * exclusive device locking and lock status, commands with no payload or with a byte-array or
 * stream payload, a query that waits for a named reply, device reset, and per-topic subscriptions.
 * All of these except GetSubscription return a Task and accept a CancellationToken.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Obrotec.Device.Model;
using Obrotec.Device.Model.Models;

namespace Obrotec.Device.Client.Usb.HLink
{
    public interface IHLinkTransport : IDisposable
    {
        IMessageBusSubscription GetSubscription(SdkSession session, string topic);

        Task DeviceLockCommand(SdkSession session, long timeout, string reason, CancellationToken ct);

        Task DeviceUnlockCommand(SdkSession session, CancellationToken ct);

        Task<ExclusiveLockStatus> DeviceLockStatusQuery(SdkSession session, CancellationToken ct);

        Task Command(SdkSession session, string messageName, CancellationToken ct = default);

        Task Command(SdkSession session, string messageName, byte[] payload, CancellationToken ct = default);

        Task Command(SdkSession session, string messageName, Stream payload, CancellationToken ct = default);

        /// <summary>
        /// Pairs the sent query name with the reply name to wait for; replyTimeout bounds that
        /// wait, and the reply arrives as raw bytes.
        /// </summary>
        Task<byte[]> Query(SdkSession session,
            string queryName,
            string replyName,
            int replyTimeout,
            Stream payload, CancellationToken ct = default);

        Task DeviceResetCommand(SdkSession session, CancellationToken ct = default);
    }
}
