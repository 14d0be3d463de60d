/*
 * Runs a USB firmware upgrade from an HPK file against one device. Create verifies the package and
 * takes its versions as the target before constructing the upgrader. Execute wraps the work in a
 * 4-minute cap and an exclusive device lock. ExecuteInternal then drives the shared
 * UsbUpgradeCommon steps: initialize, one or two upload cycles with a reboot between them, and
 * finalize. Initialize and the post-flash reboot may hand back a reconnected device, which
 * replaces _lastDevice so that later steps and the final unlock talk to the current connection.
 */
using System.Diagnostics.CodeAnalysis;
using Obrotec.Device.Client.Usb.HLink;
using Obrotec.Logging;
using Obrotec.Sdk.Extensions;
using Obrotec.Sdk.Models;
using Obrotec.Sdk.Models.Exceptions;
using Obrotec.Sdk.Upgraders.Usb.Hpk;
using Microsoft.Extensions.Logging;

namespace Obrotec.Sdk.Upgraders.Usb;

public class UsbUpgrader : IFirmwareUpgrader
{
    private readonly IHLinkConfig _config;
    private readonly ILogger<UsbUpgrader> _logger;
    private readonly string _hpkFilePath;
    private readonly IUsbDevice _originalDevice;
    private readonly IDeviceMonitor _monitor;
    private readonly UpgradeProgressTracker _progressTracker;

    /// <summary>
    /// Replaced whenever a reboot yields a reconnected device. Execute's finally releases the lock
    /// on this device, not on _originalDevice.
    /// </summary>
    private IUsbDevice _lastDevice;

    public FirmwareVersion DesiredVersion { get; private set; }

    private UsbUpgrader(
        IHLinkConfig config,
        string hpkFilePath,
        IUsbDevice device,
        FirmwareVersion desiredVersion,
        IDeviceMonitor monitor
    ) {
        var fullPath = Path.GetFullPath(hpkFilePath);
        if (!File.Exists(fullPath))
        {
            throw new ArgumentException($"File not found: {fullPath}.", nameof(hpkFilePath));
        }
        _config = config;
        _logger = LogFactory.CreateLogger<UsbUpgrader>();
        _hpkFilePath = hpkFilePath;
        _originalDevice = device;
        _lastDevice = device;
        DesiredVersion = desiredVersion;
        _monitor = monitor;
        _progressTracker = new(_logger);
    }

    internal static IFirmwareUpgrader Create(
        IHLinkConfig config,
        string hpkFilePath,
        IUsbDevice device,
        [DisallowNull] IDeviceMonitor deviceMonitor
    ) {
        var fullPath = Path.GetFullPath(hpkFilePath);
        // Any result other than Valid (missing file, no marker, null header, hash mismatch)
        // becomes an ArgumentException. A null version falls back to FirmwareVersion.Zero as the
        // target.
        var verification = HpkReader.Verify(fullPath);
        if (verification.Result != HpkVerificationResult.Valid) {
            throw new ArgumentException($"Invalid HPK file, {verification.Result}: {hpkFilePath}.", nameof(hpkFilePath));
        }
        return new UsbUpgrader(config, fullPath, device, verification.Version ?? FirmwareVersion.Zero, deviceMonitor);
    }

    public async Task<Result> Execute(CancellationToken ct = default)
    {
        // Cap the execution to 4 minutes
        var timeoutCts = new CancellationTokenSource(TimeSpan.FromMinutes(4));
        // The linked token cancels on either the caller's token or the timeout. Only this token
        // reaches ExecuteInternal; the lock and unlock calls use the caller's token alone.
        using var upgradeCts = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token);

        try {
            // Start progress reports before taking an exclusive lock to not block the report/progress
            // registration on the (potential) event stream device.
            _progressTracker.Start();

            // 4 * 60 * 1000 + 5000 = 245000, which is the 240000 of the upgrade cap plus 5000 when
            // read as milliseconds. A failed lock is thrown by ThrowIfError and handled by the
            // general catch below.
            var lockResult = await _lastDevice.TakeExclusiveLock(4 * 60 * 1000 + 5000, "Updating firmware", ct);
            lockResult.ThrowIfError();
            return await ExecuteInternal(upgradeCts.Token);
        } catch (OperationCanceledException canceled) {
            _progressTracker.ReportError("Upgrade was canceled.");
            return Obrotec.Sdk.Extensions.ExceptionExtension.ToSdkResult(canceled);
        } catch (Exception exception) {
            _progressTracker.ReportError(exception);
            return exception.ToSdkResult();
        }
        finally {
            // Runs on every path, including failures before the lock was taken. Cancelling the
            // linked source afterwards signals anything still observing its token.
            var unlockResult = await _lastDevice.ReleaseExclusiveLock(ct);
            unlockResult.LogIfError(_logger, "Failed to unlock device after firmware upgrade.");
            await upgradeCts.CancelAsync();
            upgradeCts.Dispose();
            timeoutCts.Dispose();
        }
    }

    private async Task<Result> ExecuteInternal(CancellationToken ct = default)
    {
        var versionResult = await _lastDevice.GetFirmwareVersion(ct);
        var currentVersion = versionResult.Value!;

        // One read stream serves both upload cycles.
        await using var hpk = File.OpenRead(_hpkFilePath);

        (IUsbDevice? device, UpgradeState newState) = await UsbUpgradeCommon.Initialize(
            _progressTracker, _monitor, _lastDevice, currentVersion, DesiredVersion, rebootTimeoutSeconds: 60, ct
        );
        if (device == null) {
            return Result.InternalError("Failed during upgrade initialize.");
        }
        // Initialize may return a reconnected device after a reboot wait of up to 60 seconds. It
        // is kept for every later call and for the final unlock.
        _lastDevice = device;

        // A first cycle can end Done, RebootNeeded or Error. Done goes straight to finalize.
        var status = await UsbUpgradeCommon.DoUpgradeCycle(_config, _progressTracker, _lastDevice, hpk, 120000, newState, ct);
        // The error message reports the tracker's last state and message so the failing step is
        // visible.
        if (status == UsbUpgradeStatus.Error) {
            var progress = _progressTracker.LastProgress;
            var errorMessage = $"Failed during first upgrade cycle; status '{status}', " +
                $"step '{progress.State}', message '{progress.ErrorMessage}'.";
            return Result.InternalError(errorMessage);
        }
        if (status == UsbUpgradeStatus.RebootNeeded) {
            // VPU rebooting, wait for device to come back online and do the second upgrade cycle
            var newDevice = await UsbUpgradeCommon.RebootAndGetReconnectedDevice(
                _progressTracker, _monitor, _lastDevice, UpgradeState.RebootExecute, 60, ct
            );
            if (newDevice == null) {
                return Result.InternalError(new FirmwareUpdateFlashRebootException("Failed during post flash reboot."));
            }
            _lastDevice = newDevice;
            // The second cycle starts at CommitUpload instead of the state returned by Initialize,
            // and it must return Done exactly.
            status = await UsbUpgradeCommon.DoUpgradeCycle(_config, _progressTracker, _lastDevice, hpk, 120000,
                UpgradeState.CommitUpload, ct);
            if (status != UsbUpgradeStatus.Done) {
                var progress = _progressTracker.LastProgress;
                var errorMessage = $"Failed during second upgrade cycle; status '{status}', " +
                    $"step '{progress.State}', message '{progress.ErrorMessage}'.";
                return Result.InternalError(errorMessage);
            }
        }
        // Reached after a non-Error first cycle, or after a successful reboot and a Done second
        // cycle.
        await UsbUpgradeCommon.Finalize(_progressTracker, _lastDevice, ct);
        return Result.Success();
    }    
}
