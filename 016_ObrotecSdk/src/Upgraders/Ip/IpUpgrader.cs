using System.Net;
using System.Security.Cryptography;
using Google.Protobuf;
using Grpc.Core;
using Microsoft.Extensions.Logging;
using Obrotec.CameraProto;
using Obrotec.Device.Client.Grpc;
using Obrotec.Logging;
using Obrotec.Sdk.Extensions;
using Obrotec.Sdk.Models;
using Obrotec.Sdk.Upgraders.Usb;
using Result = Obrotec.Sdk.Models.Result;
using File = System.IO.File;
using StatusCode = Obrotec.CameraProto.StatusCode;

namespace Obrotec.Sdk.Upgraders.Ip;

/// <summary>
/// Upgrades an IP camera from a cpio firmware package over the camera's gRPC API, in the order
/// <see cref="IFirmwareUpgrader.Execute"/> documents: the package hash is checked against the
/// camera (Started), the image is uploaded and flashed (FlashUpload, Flash), the camera reboots
/// and is waited for (RebootExecute, RebootReconnect), then the image is uploaded once more for the
/// camera to verify against what it now runs (CommitUpload, CommitVerify). The camera has no
/// reboot before flashing, so those two states are not reported.
/// </summary>
public sealed class IpUpgrader : IFirmwareUpgrader
{
    private const int ChunkSize = 8192;
    private static readonly TimeSpan ExecutionCap = TimeSpan.FromMinutes(10);
    private static readonly TimeSpan ReconnectTimeout = TimeSpan.FromMinutes(3);
    private static readonly TimeSpan ReconnectRetryDelay = TimeSpan.FromSeconds(2);

    private readonly ILogger<IpUpgrader> _logger;
    private readonly string _cpioFilePath;
    private readonly IPAddress _address;
    private readonly IGrpcClientFactory _clientFactory;
    private readonly UpgradeProgressTracker _progressTracker;

    public FirmwareVersion DesiredVersion { get; }

    private IpUpgrader(string cpioFilePath, IPAddress address, FirmwareVersion desiredVersion, IGrpcClientFactory clientFactory)
    {
        _logger = LogFactory.CreateLogger<IpUpgrader>();
        _cpioFilePath = cpioFilePath;
        _address = address;
        DesiredVersion = desiredVersion;
        _clientFactory = clientFactory;
        _progressTracker = new(_logger);
    }

    /// <summary>
    /// Reads the package's version first, so a file that is no firmware package is refused before
    /// the camera is touched.
    /// </summary>
    internal static IFirmwareUpgrader Create(string cpioFilePath, IPAddress address, IGrpcClientFactory? clientFactory = null)
    {
        var fullPath = Path.GetFullPath(cpioFilePath);
        if (!File.Exists(fullPath))
        {
            throw new ArgumentException($"File not found: {fullPath}.", nameof(cpioFilePath));
        }
        var version = FirmwareChecker.GetVersionForIpDevice(fullPath).GetAwaiter().GetResult();
        if (!version.IsSuccess)
        {
            throw new ArgumentException($"Invalid firmware package, {version.Message}: {cpioFilePath}.", nameof(cpioFilePath));
        }
        return new IpUpgrader(fullPath, address, version.Value, clientFactory ?? new GrpcClientFactory());
    }

    public async Task<Result> Execute(CancellationToken ct = default)
    {
        using var timeoutCts = new CancellationTokenSource(ExecutionCap);
        using var upgradeCts = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token);
        var token = upgradeCts.Token;
        ICameraGrpcClient? client = null;
        try
        {
            _progressTracker.Start();
            client = await _clientFactory.CreateCameraGrpcClient(_address, token).ConfigureAwait(false);

            _progressTracker.ReportProgress(UpgradeState.Started, 0);
            var md5 = await ComputeMd5(token).ConfigureAwait(false);
            ThrowIfFailed(await client.VerifyIntegrity(new VerificationRequest { Format = VerificationFormat.Md5Sum, Data = ByteString.CopyFrom(md5) }, 0, token).ConfigureAwait(false), "VerifyIntegrity");

            _progressTracker.ReportProgress(UpgradeState.FlashUpload, 0);
            using (var flash = client.UpgradeFlash(0, token))
            {
                await Upload(flash, UpgradeState.FlashUpload, token).ConfigureAwait(false);
                _progressTracker.ReportProgress(UpgradeState.Flash, 0);
                ThrowIfFailed(await flash.ResponseAsync.ConfigureAwait(false), "UpgradeFlash");
            }

            _progressTracker.ReportProgress(UpgradeState.RebootExecute, 0);
            ThrowIfFailed(await client.Reboot(0, token).ConfigureAwait(false), "Reboot");
            client.Dispose();
            client = null;

            _progressTracker.ReportProgress(UpgradeState.RebootReconnect, 0);
            client = await Reconnect(token).ConfigureAwait(false);

            _progressTracker.ReportProgress(UpgradeState.CommitUpload, 0);
            using (var verify = client.UpgradeVerify(0, token))
            {
                await Upload(verify, UpgradeState.CommitUpload, token).ConfigureAwait(false);
                _progressTracker.ReportProgress(UpgradeState.CommitVerify, 0);
                ThrowIfFailed(await verify.ResponseAsync.ConfigureAwait(false), "UpgradeVerify");
            }

            _progressTracker.ReportProgress(UpgradeState.Success, 1);
            _logger.LogInformation("Firmware upgrade of {Address} completed after {Seconds:0.0} seconds, the new version is {FirmwareVersion}.",
                _address, _progressTracker.Elapsed.TotalSeconds, DesiredVersion.ToString(FirmwareStringFormat.Full));
            return Result.Success();
        }
        catch (Exception ex)
        {
            _progressTracker.ReportError(ex);
            return ex.ToSdkResult();
        }
        finally
        {
            client?.Dispose();
        }
    }

    private async Task<byte[]> ComputeMd5(CancellationToken ct)
    {
        await using var file = File.OpenRead(_cpioFilePath);
        return await MD5.HashDataAsync(file, ct).ConfigureAwait(false);
    }

    private async Task Upload(AsyncClientStreamingCall<Chunk, DeviceStatus> call, UpgradeState state, CancellationToken ct)
    {
        await using var file = File.OpenRead(_cpioFilePath);
        var buffer = new byte[ChunkSize];
        long sent = 0;
        int read;
        while ((read = await file.ReadAsync(buffer, ct).ConfigureAwait(false)) > 0)
        {
            await call.RequestStream.WriteAsync(new Chunk { Content = ByteString.CopyFrom(buffer, 0, read) }, ct).ConfigureAwait(false);
            sent += read;
            _progressTracker.ReportProgress(state, file.Length == 0 ? 1 : (double)sent / file.Length);
        }
        await call.RequestStream.CompleteAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// The camera is back once it answers a version request again.
    /// </summary>
    private async Task<ICameraGrpcClient> Reconnect(CancellationToken ct)
    {
        var deadline = DateTime.UtcNow + ReconnectTimeout;
        while (true)
        {
            await Task.Delay(ReconnectRetryDelay, ct).ConfigureAwait(false);
            ICameraGrpcClient? client = null;
            try
            {
                // The factory itself asks for the version, so a camera still rebooting fails here.
                client = await _clientFactory.CreateCameraGrpcClient(_address, ct).ConfigureAwait(false);
                await client.GetDeviceVersion(0, ct).ConfigureAwait(false);
                return client;
            }
            catch (Exception ex) when (!ct.IsCancellationRequested && DateTime.UtcNow < deadline)
            {
                _logger.LogDebug("Waiting for {Address} to come back after reboot: {Message}", _address, ex.Message);
                client?.Dispose();
            }
        }
    }

    private static void ThrowIfFailed(DeviceStatus status, string methodName)
    {
        if (status.Code != StatusCode.Ok)
        {
            throw new Models.Exceptions.InternalErrorException($"{methodName} failed. RPC result {status.Code}: {status.Message}".Trim());
        }
    }
}
