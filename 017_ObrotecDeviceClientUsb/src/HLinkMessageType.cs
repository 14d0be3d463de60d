/*
 * Declares the three HLink message kinds, the public contract of a USB-attached camera client, and
 * the factory that creates a client from an SDK session and a device descriptor. The client
 * interface joins PTZ and image-setting operations with identity properties, an exclusive lock,
 * timed request operations, subscription streams and tunneled gRPC calls, and it is disposable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Obrotec.Device.Client.Usb.Exceptions;
using Obrotec.Device.Client.Usb.Extensions;
using Obrotec.Device.Client.Usb.Helpers;
using Obrotec.Device.Client.Usb.Models;
using Obrotec.Device.Model;
using Obrotec.Device.Model.Extensions;
using MessagePack;
using UpgradeStatus = Obrotec.Device.Client.Usb.Models.UpgradeStatus;

namespace Obrotec.Device.Client.Usb
{
    public enum HLinkMessageType
    {
        Command,
        Query,
        Subscribe
    }

    public interface ICameraUsbClient : IUsbPtz, IUsbImageSettings, IDisposable
    {
        /// <summary>
        /// Lets callers check a client before issuing calls after it has been disposed.
        /// </summary>
        bool IsDisposed { get; }

        string DeviceId { get; }

        string Serial { get; }

        ushort VendorId { get; }

        ushort ProductId { get; }

        Manufacturer Manufacturer { get; }

        DeviceModel Model { get; }

        /// <summary>
        /// Paired with ReleaseExclusiveLock; the reason string goes along with the lock request.
        /// </summary>
        Task TakeExclusiveLock(int timeout, string reason, CancellationToken ct);

        Task ReleaseExclusiveLock(CancellationToken ct);

        Task<AutozoomResponse> GetAutozoomStatus(int timeout, CancellationToken ct = default);

        Task<AutozoomResponse> EnableAutozoom(int timeout, CancellationToken ct = default);

        Task<AutozoomResponse> DisableAutozoom(int timeout, CancellationToken ct = default);

        Task<AutozoomResponse> SetAutozoomMode(AutozoomRequest autozoom, int timeout, CancellationToken ct = default);

        Task<FaceBasedExposureStatus> GetFaceBasedExposureStatus(int timeout, CancellationToken ct = default);

        Task EnableFaceBasedExposure(CancellationToken ct = default);

        Task DisableFaceBasedExposure(CancellationToken ct = default);

        Task<ProductInfo> GetProductInfo(int timeout, CancellationToken ct = default);

        Task Reboot(CancellationToken ct = default);

        Task<RunHpkResponse> RunHpkScript(int timeout, CancellationToken ct = default);

        /// <summary>
        /// Both stream members return IAsyncEnumerable and are read with await foreach;
        /// GetSubscriptionStream is generic over the element type of the topic.
        /// </summary>
        IAsyncEnumerable<UpgradeStatus> GetUpgradeStatusSubscriptionStream(int timeout, CancellationToken ct = default);

        Task<HcpWriteResponse> WriteHcp(Stream fileStream, int timeout, CancellationToken ct = default);

        /// <summary>
        /// timeout defaults to -1 here, while the other timed members require it explicitly.
        /// </summary>
        IAsyncEnumerable<T> GetSubscriptionStream<T>(string topic, int timeout = -1, CancellationToken ct = default);

        /// <summary>
        /// The three gRPC members take a timeout but no CancellationToken, unlike most other
        /// members here.
        /// </summary>
        Task<TunneledGrpcResponse> SendGrpcNormalRpc(string rpcName, byte[] grpcMessage, int timeout);

        Task<TunneledGrpcResponse> SendGrpcStreamUnary(string rpcName, byte[] grpcMessage, int timeout);

        Task<TunneledGrpcResponse> SendGrpcUnaryStream(string rpcName, byte[] grpcMessage, int timeout);
        Task<IReadOnlyList<StreamStatus>> GetStreamStatus(int timeout, CancellationToken ct = default);
        Task<SetTimeResponse> SetTime(DateTime time, int timeout, CancellationToken ct = default);
        Task<GetTimeResponse> GetTime(int timeout, CancellationToken ct = default);
        Task<double> GetUptime(int timeout, CancellationToken ct = default);
        Task<GetLogResponse> GetLog(int timeout, CancellationToken ct = default);
        /// <summary>
        /// Each Start/Stop pair takes only a token and returns no result.
        /// </summary>
        Task StartAutozoomSnooping(CancellationToken ct = default);
        Task StopAutozoomSnooping(CancellationToken ct = default);
        Task StartPeopleCount(CancellationToken ct = default);
        Task StopPeopleCount(CancellationToken ct = default);
    }

    public interface ICameraUsbClientFactory
    {
        /// <summary>
        /// Asynchronous and cancellable; the session and the descriptor are all it receives to
        /// build a client.
        /// </summary>
        Task<ICameraUsbClient> CreateCameraUsbClient(SdkSession session, IDeviceDescriptor device,
            CancellationToken ct);
    }
}
