/*
 * Hosted background worker that prepares camera support after startup and routes device events to
 * the camera and maintenance components. ExecuteAsync loads reference JPEG frames while the camera
 * driver installs, then subscribes to connectivity and SDK events before monitoring begins. It
 * then starts telemetry and the updater in a suspended state, starts the connectivity monitor, and
 * last of all the named-pipe RPC server. Connectivity events resume or suspend telemetry and
 * updates around the first and last connected device, and switch IP discovery on or off when
 * discovery is limited to the USB-to-PoE network. SDK events ignore non-Obrotec devices and add or
 * remove USB and IP cameras through the camera manager.
 */
using RalroTia.Extensions;
using RalroTia.VideoStreaming;
using Obrotec.Logging;
using Obrotec.Sdk;
using Obrotec.Device.Model;
using RalroTia.Models;
using RalroTia.Cameras;
using RalroTia.Telemetry;
using Microsoft.ApplicationInsights;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RalroTia.SwdCamera;
using Obrotec.Resources;
using Obrotec.Evritra.Tsms.HwPluginServer;
using RalroTia.Services;
using RalroTia.Logging;
using Obrotec.Sdk.Models;

namespace RalroTia
{
    internal class ServiceManager : BackgroundService
    {
        private readonly ILogger _logger;
        private readonly TelemetryClient _telemetryClient;
        private readonly ISdk _sdk;
        private readonly IIpDeviceMonitor _ipDeviceMonitor;
        private readonly IDeviceConnectivityMonitor _connectivityMonitor;
        private readonly IJpegVideoFrameLoader _jpegVideoFrameLoader;
        private readonly ICameraManager _cameraManager;
        private readonly IAppTelemetryManager _appTelemetryManager;
        private readonly ISoftwareUpdater _softwareUpdater;
        private readonly ISwdCameraDriver _swdCameraDriver;
        private readonly ITsmsHwPluginServerV1 _tsmsHwPluginServerV1;
        /// <summary>
        /// Captured in ExecuteAsync so the token-less event handlers can pass the host's shutdown
        /// token on. Handlers are subscribed only after it is set.
        /// </summary>
        private CancellationToken _stoppingToken;

        public ServiceManager(
                IHostEnvironment environment,
                TelemetryClient telemetryClient,
                ISdk sdk,
                IEnumerable<IDeviceMonitor> deviceMonitors,
                IDeviceConnectivityMonitor connectivityMonitor,
                IJpegVideoFrameLoader jpegVideoFrameLoader,
                ICameraManager cameraManager,
                IAppTelemetryManager appTelemetryManager,
                ISoftwareUpdater softwareUpdater,
                ISwdCameraDriver swdCameraDriver,
                ITsmsHwPluginServerV1 tsmsHwPluginServerV1)
        {
            _logger = LogFactory.CreateLogger<ServiceManager>();
            // not possible the environment is null, an exception would have been thrown by now:
            // this is here to avoid warning for possible null reference
            if (environment != null)
            {
                _logger.LogDebug("Startup folder: {StartFolder}", Environment.CurrentDirectory);
            }

            _telemetryClient = telemetryClient;
            _sdk = sdk;
            // First throws if no registered device monitor implements IIpDeviceMonitor, which
            // aborts construction and host startup.
            _ipDeviceMonitor = deviceMonitors.OfType<IIpDeviceMonitor>().First();
            _connectivityMonitor = connectivityMonitor;
            _jpegVideoFrameLoader = jpegVideoFrameLoader;
            _cameraManager = cameraManager;
            _appTelemetryManager = appTelemetryManager;
            _softwareUpdater = softwareUpdater;
            _swdCameraDriver = swdCameraDriver;
            _tsmsHwPluginServerV1 = tsmsHwPluginServerV1;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            AsyncId.Set("ServiceManager");
            _stoppingToken = stoppingToken;

            var camFramesFolder = ProgramFilePaths.GetCameraFramesFolder();
            // Started without awaiting, so frame loading overlaps the driver installation below.
            var loadFramesTask = _jpegVideoFrameLoader.Load(camFramesFolder, "main_*.jpg");

            try
            {
                _swdCameraDriver.Install(stoppingToken);
            }
            catch (Exception ex)
            {
                // Silent only for a cancellation caused by shutdown. Any other failure, including
                // a cancellation while the host is still running, is logged, and startup continues
                // without the driver.
                if (!(ex is OperationCanceledException) || !stoppingToken.IsCancellationRequested)
                {
                    _logger.LogError(ex, "Driver intallation failed. {ErrorType}: {ErrorMessage}", ex.GetType().Name, ex.Message);
                }
            }

            // Frames are fully loaded before any connect event can add a camera.
            await loadFramesTask;

            // Handlers are attached before monitoring starts, so devices already present at
            // startup raise connect events that are handled.
            _connectivityMonitor.ObrotecFirstConnected += Connectivity_ObrotecFirstConnected;
            _connectivityMonitor.ObrotecLastDisconnected += Connectivity_ObrotecLastDisconnected;
            _connectivityMonitor.ObrotecFirstIpConnected += Connectivity_ObrotecFirstIpConnected;
            _connectivityMonitor.ObrotecLastIpDisconnected += Connectivity_ObrotecLastIpDisconnected;
            _connectivityMonitor.ObrotecUsbToPoeConnected += Connectivity_ObrotecUsbToPoeConnected;
            _sdk.DeviceConnected += Sdk_DeviceConnected;
            _sdk.DeviceDisconnected += Sdk_DeviceDisconnected;

            await StartSdkDeviceMonitors(stoppingToken);

            // Not awaited. Each component is suspended right after starting and stays idle until
            // the first-connected event resumes it.
            _appTelemetryManager.StartAsync(stoppingToken);
            _appTelemetryManager.Suspend(); // App telemetry starts suspended
            _softwareUpdater.StartAsync(stoppingToken);
            _softwareUpdater.Suspend(); // Software updater starts suspended

            _connectivityMonitor.StartAsync();
            try
            {
                // A server start failure is logged and ExecuteAsync returns. A BackgroundService
                // ending does not stop the host, so camera handling keeps running.
                await Start_TsmsHwPluginServerV1(stoppingToken);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to start the TSMS HwPlugin named-pipe RPC server.");
            }
        }

        public override async Task StopAsync(CancellationToken cancellationToken)
        {
            // The base call cancels the stopping token and waits for ExecuteAsync or for
            // cancellationToken, whichever comes first. Collection and flushing then run inside
            // the host's 3-second shutdown window.
            await base.StopAsync(cancellationToken);

            GC.Collect();
            GC.WaitForPendingFinalizers();

            // Flush pushes buffered telemetry before the process exits.
            _telemetryClient?.Flush();
        }

        private async Task StartSdkDeviceMonitors(CancellationToken stoppingToken)
        {
            AsyncId.Set("SdkMonitor");

            // In USB-to-PoE-only mode, discovery is stopped before monitoring begins and restarted
            // only when the first IP device connects.
            if (Config.DiscoverOnUsbToPoeNetworkOnly)
            {
                await _ipDeviceMonitor.StopDiscovery().ConfigureAwait(false);
            }

            await _sdk.StartMonitoring(stoppingToken);
        }

        private void Connectivity_ObrotecFirstConnected(object sender, EventArgs e)
        {
            _logger.LogDebug("A Obrotec device is connected.");
            _appTelemetryManager.Resume();
            _softwareUpdater.Resume();
        }

        private void Connectivity_ObrotecLastDisconnected(object sender, EventArgs e)
        {
            _logger.LogDebug("Last Obrotec device disconnected.");
            _appTelemetryManager.Suspend();
            _softwareUpdater.Suspend();
        }

        private void Connectivity_ObrotecFirstIpConnected(object sender, EventArgs e)
        {
            _logger.LogInformation("A Obrotec IP device is connected.");
            if (Config.DiscoverOnUsbToPoeNetworkOnly)
            {
                // The handler is synchronous, so the thread raising the event blocks until
                // discovery has restarted.
                _ipDeviceMonitor.RestartDiscovery().ConfigureAwait(false).GetAwaiter().GetResult();
            }
        }


        private void Connectivity_ObrotecLastIpDisconnected(object sender, EventArgs e)
        {
            _logger.LogInformation("Last Obrotec IP device disconnected.");
            if (Config.DiscoverOnUsbToPoeNetworkOnly)
            {
                _ipDeviceMonitor.StopDiscovery().ConfigureAwait(false).GetAwaiter().GetResult();
            }
        }

        private void Connectivity_ObrotecUsbToPoeConnected(object sender, AssociatedCameraInfo camera)
        {
            // A null camera is ignored.
            if (camera != null)
            {
                _cameraManager.InitSoftCameraEarlyBringUp(camera, _stoppingToken);
            }
        }

        private void Sdk_DeviceConnected(object sender, DeviceConnectionChangeEventArgs args)
        {
            // Events for other manufacturers are ignored before any firmware query or camera work.
            if (args.Device.Manufacturer != Manufacturer.Obrotec)
                return;

            LogCameraConnectedInformation(args.Device);

            if (Config.FeatureToggleOnCameraConnect)
            {
                // Runs on the thread pool so the connect handler does not wait on the device. If
                // shutdown is already requested, the task never starts.
                Task.Run(() => SoftwareUpdater.ApplyDeviceFeatureToggles(_logger, args.Device, _stoppingToken), _stoppingToken);
            }

            // The USB and IP checks are independent. A device matching both is added both ways,
            // and the disconnect handler removes it both ways.
            if (args.Device.IsUsbCamera())
            {
                _cameraManager.AddUsbCamera(args.Device, _stoppingToken);
            }

            if (args.Device.IsSupportedIpCamera())
            {
                _cameraManager.AddSoftCamera(args.Device.ToIpCameraDevice(), _stoppingToken);
            }
        }

        private void Sdk_DeviceDisconnected(object sender, DeviceConnectionChangeEventArgs args)
        {
            if (args.Device.Manufacturer != Manufacturer.Obrotec)
                return;

            _logger.LogInformation("Obrotec {DeviceModel} device disconnected (ID={DeviceId}, SN={SerialNumber}).",
                    args.Device.Model, args.Device.Id, args.Device.Serial);

            if (args.Device.IsUsbCamera())
            {
                _cameraManager.RemoveUsbCamera(args.Device);
            }

            if (args.Device.IsSupportedIpCamera())
            {
                _cameraManager.RemoveSoftCamera(args.Device.ToIpCameraDevice());
            }
        }

        /// <summary>
        /// Reads firmware synchronously, showing "N/A" when it is unavailable. The IP check comes
        /// first, so a device that implements both interfaces logs in the IP form. With the X4
        /// format, a VendorId of 1234 prints as 0x04D2.
        /// </summary>
        private void LogCameraConnectedInformation(IDevice device)
        {
            var versionFw = device.GetFwVersionSync(_logger, _stoppingToken);
            var fwStr = versionFw == null ? "N/A" : versionFw.ToString(FirmwareStringFormat.Full);

            if (device is IIpDevice ipDevice)
            {
                _logger.LogInformation("Obrotec {DeviceModel} device connected "
                        + "(ID={DeviceId}, IP={IpAddress}, Firmware={FirmwareVersion}, SN={SerialNumber}).",
                        ipDevice.Model, ipDevice.Id, ipDevice.IpAddress, fwStr, ipDevice.Serial);
                return;
            }
            if (device is IUsbDevice usbDevice)
            {
                _logger.LogInformation("Obrotec {DeviceModel} device connected "
                        + "(ID={DeviceId}, VID=0x{VID:X4}, PID=0x{PID:X4}, Firmware={FirmwareVersion}, SN={SerialNumber}).",
                        usbDevice.Model, usbDevice.Id, usbDevice.VendorId, usbDevice.ProductId,
                        fwStr, usbDevice.Serial);
                return;
            }
            _logger.LogInformation("Obrotec {DeviceModel} device connected "
                        + "(ID={DeviceId}, Firmware={FirmwareVersion}, SN={SerialNumber}).",
                        device.Model, device.Id, fwStr, device.Serial);
        }

        /// <summary>
        /// Listens on the pipe named "ObrotecTsmsHwPlugin_v1". The success line is written only
        /// after Start returns without throwing.
        /// </summary>
        private async Task Start_TsmsHwPluginServerV1(CancellationToken stoppingToken)
        {
            AsyncId.Set("TsmsHwPluginServer");
            await _tsmsHwPluginServerV1.Start("ObrotecTsmsHwPlugin_v1", stoppingToken);
            _logger.LogInformation("TSMS HwPlugin named-pipe RPC server started.");
        }
    }
}
