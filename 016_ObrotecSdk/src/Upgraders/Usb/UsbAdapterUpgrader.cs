/*
 * Upgrades a USB adapter's firmware, and possibly a device behind it, from an HPK package file.
 * Create checks the package and reads its target version before construction. Execute takes an
 * exclusive lock, runs ExecuteInternal under a six-minute timeout, turns exceptions into results
 * and releases the lock. ExecuteInternal reads the current version and prepares the device, then
 * runs an upload cycle, an optional reboot with a commit cycle, and an optional wait for the
 * attached device. Each reconnect replaces _lastDevice, so later steps and the final lock release
 * all use the newest device handle.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Obrotec.Device.Client.Usb;
using Obrotec.Device.Client.Usb.HLink;
using Obrotec.Device.Client.Usb.Models;
using Obrotec.Device.Model;
using Obrotec.Logging;
using Obrotec.Sdk.Devices;
using Obrotec.Sdk.Extensions;
using Obrotec.Sdk.Models;
using Obrotec.Sdk.Models.Exceptions;
using Obrotec.Sdk.Upgraders.Usb.Hpk;
using Microsoft.Extensions.Logging;
using static Obrotec.Device.Client.Usb.Models.UpgradeStatus;

namespace Obrotec.Sdk.Upgraders.Usb
{
    public class UsbAdapterUpgrader : IFirmwareUpgrader
    {
        private readonly IHLinkConfig _config;
        private readonly ILogger<UsbAdapterUpgrader> _logger;
        private readonly string _hpkFilePath;
        /// <summary>
        /// Never reassigned; after reconnects its Model and Id are compared against the current
        /// device to decide whether to wait for the attached device.
        /// </summary>
        private readonly UsbAdapterDevice _originalDevice;
        private readonly IDeviceMonitor _monitor;
        private readonly UpgradeProgressTracker _progressTracker;

        /// <summary>
        /// Current handle for the device, replaced by Initialize, by the post-flash reboot and by
        /// the attached-device wait, since each reconnect yields a new object.
        /// </summary>
        private IUsbDevice _lastDevice;
        
        /// <summary>
        /// Taken from the verified package, or FirmwareVersion.Zero when the package reports no
        /// version.
        /// </summary>
        public FirmwareVersion DesiredVersion { get; private set; }

        /// <summary>
        /// Private, so instances come only from Create, which has already resolved the path and
        /// verified the package; the existence check here still rejects a file removed in between.
        /// </summary>
        private UsbAdapterUpgrader(IHLinkConfig config, string hpkFilePath, UsbAdapterDevice device, FirmwareVersion desiredVersion, IDeviceMonitor monitor)
        {
            hpkFilePath = Path.GetFullPath(hpkFilePath);
            if (!File.Exists(hpkFilePath))
            {
                throw new ArgumentException($"File not found: {hpkFilePath}.", nameof(hpkFilePath));
            }

            _config = config;
            _logger = LogFactory.CreateLogger<UsbAdapterUpgrader>();
            _hpkFilePath = hpkFilePath;
            _originalDevice = device;
            _lastDevice = device;
            DesiredVersion = desiredVersion;
            _monitor = monitor;
            _progressTracker = new UpgradeProgressTracker(_logger);
        }

        /// <summary>
        /// Any verification result other than Valid throws ArgumentException, with the result name
        /// in the message, before an upgrader exists.
        /// </summary>
        internal static IFirmwareUpgrader Create(IHLinkConfig config, string hpkFilePath, UsbAdapterDevice device, IDeviceMonitor deviceMonitor)
        {
            var fullPath = Path.GetFullPath(hpkFilePath);
            var hpkVerification = HpkReader.Verify(fullPath);
            if(hpkVerification.Result != HpkVerificationResult.Valid)
            {
                throw new ArgumentException($"Invalid HPK file, {hpkVerification.Result}: {hpkFilePath}.", nameof(hpkFilePath));
            }

            return new UsbAdapterUpgrader(config, fullPath, device, hpkVerification.Version ?? FirmwareVersion.Zero, deviceMonitor);
        }

        public async Task<Result> Execute(CancellationToken ct = default)
        {
            // Either the caller's token or the six-minute timeout cancels the linked token that
            // ExecuteInternal receives.
            var timeoutCts = new CancellationTokenSource(TimeSpan.FromMinutes(6));
            var upgradeCts = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token);
            try
            {
                // ThrowIfError turns a failed lock into an exception handled below, so
                // ExecuteInternal does not run without the lock.
                _progressTracker.Start();
                (await _lastDevice.TakeExclusiveLock(365 * 1000, "Updating firmware", ct).ConfigureAwait(false)).ThrowIfError();
                return await ExecuteInternal(upgradeCts.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException exception)
            {
                // Caller cancellation and the six-minute timeout both end here and are reported
                // the same way.
                _progressTracker.ReportError("Upgrade was canceled.");
                return exception.ToSdkResult();
            }
            catch (Exception exception)
            {
                _progressTracker.ReportError(exception);
                return exception.ToSdkResult();
            }
            finally
            {
                (await _lastDevice.ReleaseExclusiveLock(ct).ConfigureAwait(false)).LogIfError(_logger, "Failed to unlock device after firmware upgrade.");
                // Cancels the linked token before disposing it, so any work still observing that
                // token stops.
                await upgradeCts.CancelAsync().ConfigureAwait(false);
                upgradeCts.Dispose();
                timeoutCts.Dispose();
            }
        }

        /// <summary>
        /// Every failure path returns an InternalError result rather than throwing; exceptions from
        /// the called steps are left to Execute.
        /// </summary>
        private async Task<Result> ExecuteInternal(CancellationToken ct = default)
        {
            var initialVersion = await GetSmartbaseVersion(_lastDevice, ct).ConfigureAwait(false);
            using var hpk = File.OpenRead(_hpkFilePath);
            // A pre-flash reboot can replace the device, and a null device means that reboot's
            // reconnect timed out.
            var (device, upgradeState) = await UsbUpgradeCommon.Initialize(_progressTracker, _monitor, _lastDevice, initialVersion, DesiredVersion, 150, ct).ConfigureAwait(false);
            if (device == null)
            {
                return Result.InternalError("Failed during upgrade initialize.");
            }

            _lastDevice = device;
            // The first cycle starts at FlashUpload, or at CommitUpload when the device already
            // runs an unverified copy of the target. The same stream is reused by the second
            // cycle.
            var upgradeStatus = await UsbUpgradeCommon.DoUpgradeCycle(_config, _progressTracker, _lastDevice, hpk, upgradeCycleTimeout: 120*1000, upgradeState: upgradeState, ct).ConfigureAwait(false);
            if (upgradeStatus == UsbUpgradeStatus.Error)
            {
                var lastKnownState = _progressTracker.LastProgress;
                return Result.InternalError($"Failed during first upgrade cycle; status '{upgradeStatus}', " +
                    $"step '{lastKnownState.State}', message '{lastKnownState.ErrorMessage}'.");
            }

            // A finished flash that asks for a reboot is followed by a reboot and a commit cycle.
            // The reconnected device must be a UsbAdapterDevice; any other type, or null, fails.
            if (upgradeStatus == UsbUpgradeStatus.RebootNeeded)
            {
                if (await UsbUpgradeCommon.RebootAndGetReconnectedDevice(_progressTracker, _monitor, _lastDevice, UpgradeState.RebootExecute, 150, ct).ConfigureAwait(false) is not UsbAdapterDevice reconnected)
                {
                    return Result.InternalError(new FirmwareUpdateFlashRebootException("Failed during post flash reboot."));
                }

                _lastDevice = reconnected;
                var secondUpgradeStatus = await UsbUpgradeCommon.DoUpgradeCycle(_config, _progressTracker, _lastDevice, hpk, upgradeCycleTimeout: 120*1000, upgradeState: UpgradeState.CommitUpload, ct).ConfigureAwait(false);
                // Only Done is accepted here, so a second RebootNeeded also counts as failure.
                if (secondUpgradeStatus != UsbUpgradeStatus.Done)
                {
                    var lastKnownState = _progressTracker.LastProgress;
                    return Result.InternalError($"Failed during second upgrade cycle; status '{secondUpgradeStatus}', " +
                        $"step '{lastKnownState.State}', message '{lastKnownState.ErrorMessage}'.");
                }
            }

            if (!await ConditionallyWaitForCameraUpgrade(upgradeTimeoutSeconds: 120, ct).ConfigureAwait(false))
            {
                _progressTracker.ReportError("Upgrade of the devices(s) connected to the USB Adapter timed out.");
                return Result.InternalError("Failed during third upgrade cycle.");
            }
            
            await UsbUpgradeCommon.Finalize(_progressTracker, _lastDevice, ct).ConfigureAwait(false);
            return Result.Success();
        }

        private static async Task<FirmwareVersion> GetSmartbaseVersion(IUsbDevice device, CancellationToken ct)
        {
            // The null-forgiving Value assumes the version read succeeded. A non-null SubDevice
            // means a camera sits behind the adapter, and that camera's version must meet the
            // minimum for upgrading through the adapter.
            var initialVersion = (await device.GetFirmwareVersion(ct).ConfigureAwait(false)).Value!;
            if (initialVersion?.SubDevice != null &&
                !FirmwareFeatureSupportVersion.UpdateThroughUsbAdapterSupported(device.Model, ConnectionType.Usb, initialVersion))
            {
                throw new NotSupportedException($"Upgrading a camera connected through a USB Adapter requires a minimum camera version of " +
                    $"'{FirmwareFeatureSupportVersion.SmartbaseMinFalconFwUpdate}'. " +
                    $"The connected camera version is '{initialVersion.SubDevice}'.");
            }

            return initialVersion;
        }

        private async Task<bool> ConditionallyWaitForCameraUpgrade(int upgradeTimeoutSeconds, CancellationToken ct)
        {
            // Waits only when the current device is an adapter but the original device had another
            // model. The wait then ends on that device's reconnect.
            if (_lastDevice.Model == DeviceModel.UsbAdapter && _originalDevice.Model != DeviceModel.UsbAdapter)
            {
                _logger.LogDebug("Waiting for the USB Adapter to upgrade {DeviceModel} device.", _originalDevice.Model);
                var reconnected = (await UsbUpgradeCommon.WaitForDeviceReconnect(_monitor, _lastDevice, upgradeTimeoutSeconds, ct)
                    .ConfigureAwait(false)) as UsbAdapterDevice;
                // A null result (timeout) or a device with a different Id both fail.
                if (reconnected?.Id != _originalDevice.Id)
                {
                    return false;
                }

                _lastDevice = reconnected;
            }

            return true;
        }
    }
}
