/*
 * Runs the same HPK-based USB upgrade sequence as UsbUpgrader with a longer budget: a 6-minute cap
 * on the whole run, and 150-second reboot waits both in Initialize and after the flash. Create
 * verifies the package and uses its versions as the target. Execute holds an exclusive lock around
 * ExecuteInternal, which initializes, runs one or two upload cycles separated by a reboot, and
 * then finalizes. Each reconnected device is swapped in as _lastDevice.
 */
using Obrotec.Device.Client.Usb.HLink;
using Obrotec.Logging;
using Obrotec.Sdk.Extensions;
using Obrotec.Sdk.Models;
using Obrotec.Sdk.Models.Exceptions;
using Obrotec.Sdk.Upgraders.Usb.Hpk;
using Microsoft.Extensions.Logging;

namespace Obrotec.Sdk.Upgraders.Usb;

public class UsbV2Upgrader : IFirmwareUpgrader
{
    private readonly IHLinkConfig _config;
    private readonly ILogger<UsbV2Upgrader> _logger;
    private readonly string _hpkFilePath;
    private readonly IUsbDevice _originalDevice;
    private readonly IDeviceMonitor _monitor;
    private readonly UpgradeProgressTracker _progressTracker;

    /// <summary>
    /// The current connection, reassigned after each reconnect so that the final unlock targets the
    /// live device.
    /// </summary>
    private IUsbDevice _lastDevice;
    public FirmwareVersion DesiredVersion { get; private set; }

    private UsbV2Upgrader(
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
        _logger = LogFactory.CreateLogger<UsbV2Upgrader>();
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
        [System.Diagnostics.CodeAnalysis.DisallowNull] IDeviceMonitor deviceMonitor
    ) {
        var fullPath = Path.GetFullPath(hpkFilePath);
        // Fails with ArgumentException on any non-Valid result. When the header yields no version,
        // the target becomes FirmwareVersion.Zero.
        var verification = HpkReader.Verify(fullPath);
        if (verification.Result != HpkVerificationResult.Valid) {
            throw new ArgumentException($"Invalid HPK file, {verification.Result}: {hpkFilePath}.", nameof(hpkFilePath));
        }
        return new UsbV2Upgrader(config, fullPath, device, verification.Version ?? FirmwareVersion.Zero, deviceMonitor);
    }

    public async Task<Result> Execute(CancellationToken ct = default)
    {
        // Cap the execution to 6 minutes
        using var timeoutCts = new CancellationTokenSource(TimeSpan.FromMinutes(6));
        // Cancels when the caller cancels or when 6 minutes pass. The lock calls use only the
        // caller's token.
        using var upgradeCts = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token);

        try {
            _progressTracker.Start();

            // 6 * 60 * 1000 + 5000 = 365000, which is the 360000 of the cap plus 5000 when read as
            // milliseconds. A failed lock is thrown and returned through the general catch.
            var lockResult = await _lastDevice.TakeExclusiveLock(6 * 60 * 1000 + 5000, "Updating firmware", ct);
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
            // Releases the lock on whichever device is current, even when the lock was never
            // acquired. It then cancels the linked source for any work still observing it.
            var unlockResult = await _lastDevice.ReleaseExclusiveLock(ct);
            unlockResult.LogIfError(_logger, "Failed to unlock device after firmware upgrade.");
            await upgradeCts.CancelAsync();
        }
    }

    private async Task<Result> ExecuteInternal(CancellationToken ct = default)
    {
        var versionResult = await _lastDevice.GetFirmwareVersion(ct);
        var currentVersion = versionResult.Value!;

        // Both upload cycles read from this single stream.
        await using var hpk = File.OpenRead(_hpkFilePath);

        (IUsbDevice? device, UpgradeState newState) = await UsbUpgradeCommon.Initialize(
            _progressTracker, _monitor, _lastDevice, currentVersion, DesiredVersion, rebootTimeoutSeconds: 150, ct
        );
        if (device == null) {
            return Result.InternalError("Failed during upgrade initialize.");
        }
        // Initialize may reboot and reconnect, waiting up to 150 seconds, and the returned device
        // is used from here on.
        _lastDevice = device;

        // The first cycle starts at the state Initialize returned. Error fails at once,
        // RebootNeeded leads to a reboot and a second cycle, and any other status goes straight to
        // finalize.
        var status = await UsbUpgradeCommon.DoUpgradeCycle(_config, _progressTracker, _lastDevice, hpk, 120000, newState, ct);
        if (status == UsbUpgradeStatus.Error) {
            var progress = _progressTracker.LastProgress;
            var errorMessage = $"Failed during first upgrade cycle; status '{status}', " +
                $"step '{progress.State}', message '{progress.ErrorMessage}'.";
            return Result.InternalError(errorMessage);
        }
        if (status == UsbUpgradeStatus.RebootNeeded) {
            // VPU rebooting, wait for device to come back online and do the second upgrade cycle.
            var newDevice = await UsbUpgradeCommon.RebootAndGetReconnectedDevice(
                _progressTracker, _monitor, _lastDevice, UpgradeState.RebootExecute, 150, ct
            );
            if (newDevice == null) {
                return Result.InternalError(new FirmwareUpdateFlashRebootException("Failed during post flash reboot."));
            }
            _lastDevice = newDevice;
            // Resumes at CommitUpload after the reboot; anything other than Done fails the upgrade.
            status = await UsbUpgradeCommon.DoUpgradeCycle(_config, _progressTracker, _lastDevice, hpk, 120000,
                UpgradeState.CommitUpload, ct);
            if (status != UsbUpgradeStatus.Done) {
                var progress = _progressTracker.LastProgress;
                var errorMessage = $"Failed during second upgrade cycle; status '{status}', " +
                    $"step '{progress.State}', message '{progress.ErrorMessage}'.";
                return Result.InternalError(errorMessage);
            }
        }
        // Reached only after a non-Error first cycle, plus a Done second cycle when a reboot was
        // needed.
        await UsbUpgradeCommon.Finalize(_progressTracker, _lastDevice, ct);
        return Result.Success();
    }
}
