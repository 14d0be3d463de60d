/*
 * Holds the upgrade steps the USB upgraders share, each reporting progress through the shared
 * UpgradeProgressTracker. Initialize picks the starting UpgradeState from the device's firmware
 * state and may reboot first. DoUpgradeCycle uploads the package, runs its script and follows the
 * device's status stream to a Done, RebootNeeded or Error outcome. RebootAndGetReconnectedDevice
 * and WaitForDeviceReconnect reboot the device and match the reconnect event to it. Finalize
 * reports success and logs the new version. Several steps report progress on "state + 1", which
 * relies on each verify or reconnect state directly following its start state in UpgradeState.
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
using Microsoft.Extensions.Logging;

namespace Obrotec.Sdk.Upgraders.Usb
{
    internal static class UsbUpgradeCommon
    {
        public static async Task<(IUsbDevice? Device, UpgradeState NextState)> Initialize(UpgradeProgressTracker progressTracker, IDeviceMonitor monitor, IUsbDevice device,
            FirmwareVersion? initialVersion, FirmwareVersion desiredVersion, int rebootTimeoutSeconds, CancellationToken ct)
        {
            var logger = LogFactory.CreateLogger(typeof(UsbUpgradeCommon));
            var state = initialVersion?.DeviceFirmwareState ?? DeviceFirmwareState.Unknown;
            var upgradeState = UpgradeState.FlashUpload;
            logger.LogInformation("Updating from {FirmwareState} version '{InitialVersion}' to version '{DesiredVersion}'.",
                state.ToString().ToLowerInvariant(), initialVersion?.ToString(FirmwareStringFormat.Full) ?? "N/A", desiredVersion);

            progressTracker.ReportProgress(UpgradeState.Started, 1);

            // Any state other than Unverified, including Unknown when no version was read, starts
            // a normal flash with the same device.
            if (state != DeviceFirmwareState.Unverified)
            {
                return (device, upgradeState);
            }

            // Continue upgrade when device is running unverified version of desired release.
            if (ShouldContinueUpgrade(initialVersion, desiredVersion, device))
            {
                logger.LogDebug("Device is already running unverified '{InitialVersion}'; performing commit.", desiredVersion);
                upgradeState = UpgradeState.CommitUpload;
            }
            
            // Unverified firmware that is not the target needs a reboot first. The reconnected
            // device, or null on timeout, is returned with FlashUpload.
            if (upgradeState == UpgradeState.FlashUpload)
            {
                // Reboot device when device is running unverified version but not the desired version.
                logger.LogInformation("Device is running unverified '{InitialVersion}' but the desired version is '{DesiredVersion}'; performing pre-flash reboot.",
                    initialVersion, desiredVersion);
                return (await UsbUpgradeCommon.RebootAndGetReconnectedDevice(progressTracker, monitor, device, UpgradeState.RebootPreFlashExecute, 
                    rebootTimeoutSeconds, ct).ConfigureAwait(false), upgradeState);
            }
            
            return (device, upgradeState);
        }

        /// <summary>
        /// Example: an adapter running unverified firmware whose MainDevice part equals the target
        /// continues to the commit even if the SubDevice parts differ. A null initial version is
        /// never equal, so it returns false.
        /// </summary>
        private static bool ShouldContinueUpgrade(FirmwareVersion? initial, FirmwareVersion desired, IDevice device)
        {
            if (initial == desired)
            {
                return true;
            }

            return device.Model == DeviceModel.UsbAdapter && initial?.MainDevice == desired.MainDevice;
        }

        public static async Task<UsbUpgradeStatus> DoUpgradeCycle(IHLinkConfig config, UpgradeProgressTracker progressTracker, IUsbDevice device,
            FileStream hpkStream, int upgradeCycleTimeout, UpgradeState upgradeState, CancellationToken ct)
        {
            var logger = LogFactory.CreateLogger(typeof(UsbUpgradeCommon));
            progressTracker.ReportProgress(upgradeState, 0);
            
            IMessageBusSubscription? subscription = null;
            try
            { 
                // Only a CameraUsbClient gets an UpgraderStatus subscription; it is set up before
                // the upload and disposed in the finally block on every exit.
                if (device.Client is CameraUsbClient usbClient)
                {
                    logger.LogDebug("Subscribing to '{HLinkMessageName}' for device '{DeviceId}'.", HLinkMessage.UpgraderStatus, device.Id);
                    subscription = usbClient.GetSubscription(HLinkMessage.UpgraderStatus);
                    await subscription.Subscribe(ct).ConfigureAwait(false);
                }
                
                // The same stream serves both the flash cycle and the commit cycle, so it is
                // rewound each time.
                hpkStream.Position = 0;
                var upload = await device.Client.WriteHcp(hpkStream, config.HcpWriteResponseTimeout, ct).ConfigureAwait(false);
                if (upload.Status != 0)
                {
                    progressTracker.ReportError($"Firmware upload: '{upload.StatusString}'.");
                    return UsbUpgradeStatus.Error;
                }
                
                progressTracker.ReportProgress(upgradeState, 1);
                ct.ThrowIfCancellationRequested();

                logger.LogDebug("Exectuting upgrade script on device '{DeviceId}'.", device.Id);
                var upgrade = await device.Client.RunHpkScript(config.HpkRunResponseTimeout, ct).ConfigureAwait(false);
                if (upgrade.Error != 0)
                {
                    progressTracker.ReportError($"Firmware write: '{upgrade.Result}'.");
                    return UsbUpgradeStatus.Error;
                }

                // The verify phase is the UpgradeState right after the one this cycle started in.
                var flashVerifyState = upgradeState + 1;
                progressTracker.ReportProgress(flashVerifyState, 0);

                double totalPoints = 0;
                double elapsedPoints = 0;
                await foreach (var status in device.Client.GetUpgradeStatusSubscriptionStream(upgradeCycleTimeout, ct).ConfigureAwait(false))
                {
                    ct.ThrowIfCancellationRequested();
                    // A status that leaves a count null keeps the previous value. Progress is
                    // reported only once a positive total is known; for example, 30 of 120 points
                    // reports 0.25.
                    totalPoints = status.TotalPoints ?? totalPoints;
                    elapsedPoints = status.ElapsedPoints ?? elapsedPoints;
                    if(totalPoints > 0)
                    {
                        progressTracker.ReportProgress(flashVerifyState, elapsedPoints / totalPoints);
                    }
                    
                    // This check comes before the error check, so a done status that needs a
                    // reboot returns RebootNeeded even if it carries error fields. A plain done is
                    // only accepted after the error check.
                    if (status.Operation == "done" && status.RebootNeeded)
                    {
                        progressTracker.ReportProgress(flashVerifyState, 1);
                        return UsbUpgradeStatus.RebootNeeded;
                    }

                    if (status.Error != 0 || status.ErrorCount > 0)
                    {
                        progressTracker.ReportError($"Device upgrade status '{status.Operation}', " +
                            $"offset {status.Offset}, " +
                            $"points {status.ElapsedPoints.GetValueOrDefault()} of {status.TotalPoints.GetValueOrDefault()}, " +
                            $"error {status.Error}, " +
                            $"error count {status.ErrorCount}.");
                        return UsbUpgradeStatus.Error;
                    }
                    
                    if (status.Operation == "done")
                    {
                        progressTracker.ReportProgress(flashVerifyState, 1);
                        return UsbUpgradeStatus.Done;
                    }
                }

                // The stream ending, for example on its timeout, without a done status is treated
                // as failure.
                progressTracker.ReportError("Upgrade status subscriber completed without receiving 'done' status.");
                return UsbUpgradeStatus.Error;
            }
            finally
            {
                if(subscription is not null)
                {
                    await subscription.DisposeAsync().ConfigureAwait(false);
                }   
            }
        }
        
        public static async Task<IUsbDevice?> RebootAndGetReconnectedDevice(UpgradeProgressTracker progressTracker, IDeviceMonitor monitor, IUsbDevice device,
            UpgradeState upgradeState, int rebootTimeoutSeconds, CancellationToken ct)
        {
            progressTracker.ReportProgress(upgradeState, 0);

            // The wait starts before the reboot command. Its method attaches the connect handler
            // before its first await, so a fast reconnect is not missed.
            var waitForReconnectTask = WaitForDeviceReconnect(monitor, device, rebootTimeoutSeconds, ct);

            await device.Client.Reboot(ct).ConfigureAwait(false);
            var rebootReconnectState = upgradeState + 1;
            // Reports 10% once the reboot command has returned, while the reconnect is still
            // pending.
            progressTracker.ReportProgress(rebootReconnectState, 0.10);
            var reconnected = await waitForReconnectTask.ConfigureAwait(false);
            // A timeout is reported as an error but still finishes the progress at 1. Deciding
            // what to do with the null result is left to the caller.
            if (reconnected == null)
            {
                progressTracker.ReportError($"Timed out waiting for camera reconnect.");
            }

            progressTracker.ReportProgress(rebootReconnectState, 1);
            return reconnected;
        }

        public static async Task<IUsbDevice?> WaitForDeviceReconnect(IDeviceMonitor monitor, IUsbDevice device, int timeoutSeconds, CancellationToken ct)
        {
            var logger = LogFactory.CreateLogger(typeof(UsbUpgradeCommon));
            var tcs = new TaskCompletionSource<IUsbDevice?>();

            // Cancellation cancels the completion source, so the awaits below throw instead of
            // returning null.
            using var registration = ct.Register(() => tcs.TrySetCanceled());

            // Exceptions cannot reach the event's raiser from an async void method, so they are
            // logged here instead.
            async void OnDeviceConnectedHandler(object? sender, DeviceConnectionChangeEventArgs eventArgs)
            {
                try
                {
                    await OnDeviceConnected(logger, device, eventArgs, tcs, ct).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    logger.LogError(e, "OnDeviceConnected failed for device '{DeviceId}'. {ErrorType}: {ErrorMessage}",
                        eventArgs.Device.Id, e.GetType().Name, e.Message);
                }
            }

            monitor.DeviceConnected += OnDeviceConnectedHandler;
            try
            {
                // A TimeoutException means no matching device connected in time and yields null.
                // The handler is always detached afterwards.
                await tcs.Task.TimeoutAfter(TimeSpan.FromSeconds(timeoutSeconds)).ConfigureAwait(false);
            }
            catch (TimeoutException)
            {
                return null;
            }
            finally
            {
                monitor.DeviceConnected -= OnDeviceConnectedHandler;
            }

            // The task has already finished at this point, so this only unwraps its device.
            return await tcs.Task.ConfigureAwait(false);
        }

        private static async Task OnDeviceConnected(ILogger logger, IUsbDevice device, DeviceConnectionChangeEventArgs eventArgs, TaskCompletionSource<IUsbDevice?> tcs, CancellationToken ct)
        {
            // The same Id is accepted after a one-second pause. TrySetResult lets the first match
            // win and ignores later events.
            if (eventArgs.Device.Id == device.Id)
            {
                // Wait for the Obrotec camera to initialize:
                await Task.Delay(1000).ConfigureAwait(false);
                tcs.TrySetResult((IUsbDevice)eventArgs.Device);
            }
            else if (device is UsbAdapterDevice adapter && 
                eventArgs.Device is UsbAdapterDevice reconnected &&
                adapter.RawSerial.Split('-')[0] == reconnected.RawSerial.Split('-')[0])
            {
                logger.LogWarning("USB adapter '{OriginalDeviceId}' reconnected as '{ReconnectedDeviceId}'.", adapter.Id, reconnected.Id);
                await Task.Delay(5000, ct).ConfigureAwait(false); // Give adapter time to initialize
                tcs.TrySetResult(reconnected);
            }
        }

        public static async Task Finalize(UpgradeProgressTracker progressTracker, IUsbDevice device, CancellationToken ct)
        {
            var logger = LogFactory.CreateLogger(typeof(UsbUpgradeCommon));
            // Success is reported before the version read. A failed read only changes the logged
            // version to "N/A", and the elapsed time is measured from the tracker's start.
            progressTracker.ReportProgress(UpgradeState.Success, 1);
            var version = await device.GetFirmwareVersion(ct).ConfigureAwait(false);
            logger.LogInformation("Firmware upgrade completed after {Seconds:0.0} seconds, the new version is {FirmwareVersion}.",
                                  DateTime.UtcNow.Subtract(progressTracker.Started).TotalSeconds,
                                  version.IsSuccess ? version.Value.ToString(FirmwareStringFormat.Full) : "N/A");
        }
    }
}
