using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Obrotec.Device.Discovery.Usb.LibUsb.Models;
using Obrotec.Device.Model;
using Obrotec.Device.Model.Events;
using Obrotec.Logging;
using Obrotec.Logging.Extensions;
using UsbDotNet;
using UsbDotNet.Core;
using UsbDotNet.Hotplug;

namespace Obrotec.Device.Discovery.Usb.LibUsb
{
    /// <summary>
    /// Direct USB discovery over UsbDotNet hotplug: raises DeviceConnect for each supported SDK
    /// device present or arriving (with its serial read from the device) and DeviceDisconnect when
    /// it leaves.
    /// </summary>
    public sealed class LibUsbDiscovery : IUsbDiscovery
    {
        /// <summary>
        /// Every product id of the maker's vendor id that is a supported SDK USB device.
        /// </summary>
        private static readonly UsbDeviceFilter SupportedDeviceFilter = new(
            new ushort[] { 0x2bd9 },
            Enumerable.Range(0, ushort.MaxValue + 1)
                .Select(pid => (ushort)pid)
                .Where(pid => DeviceConstant.IsSupportedSdkUsbDevice(0x2bd9, pid))
                .ToHashSet());

        private readonly IUsb _usb;
        private readonly IUsbHotplugMonitor _hotplugMonitor;
        private readonly ILogger _logger;
        /// <summary>
        /// Keyed by UsbDotNet device key, because a Left event carries only the descriptor and the
        /// serial can no longer be read then.
        /// </summary>
        private readonly ConcurrentDictionary<string, IDiscoveredDevice> _connectedDevices = new();
        private int _isRunning;
        private bool _disposed;
        private CancellationTokenSource? _cts;
        private Task? _discoveryTask;

        [Obsolete("Property will be removed in SDK version 3.")]
        public bool IsSuspended { get; private set; }
        public event EventHandler<DeviceAccessDeniedEventArgs>? DeviceAccessDenied;
        public event EventHandler<DeviceConnectionEventArgs>? DeviceConnect;
        public event EventHandler<DeviceConnectionEventArgs>? DeviceDisconnect;

        /// <summary>
        /// Without a hotplug monitor one is made over the given USB context.
        /// </summary>
        public LibUsbDiscovery(IUsb usb, IUsbHotplugMonitor? hotplugMonitor = null, ILoggerFactory? loggerFactory = null)
        {
            if (loggerFactory != null)
                LogFactory.Initialize(loggerFactory);
            _logger = LogFactory.CreateLogger<LibUsbDiscovery>();
            _usb = usb;
            _hotplugMonitor = hotplugMonitor ?? new UsbHotplugMonitor(usb);
        }

        public Task Start(SdkSession session)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            if (Interlocked.Exchange(ref _isRunning, 1) != 0)
                throw new InvalidOperationException($"{nameof(LibUsbDiscovery)} is already running.");

            _logger.LogDebug("Starting LibUsbDiscovery, sessionId='{SessionId}'.", session.SessionId);
            _cts?.Dispose();
            _cts = new CancellationTokenSource();
            _discoveryTask = RunDiscoveryLoop(_cts.Token);
            return Task.CompletedTask;
        }

        private async Task RunDiscoveryLoop(CancellationToken ct)
        {
            try
            {
                await foreach (var usbHotplugEvent in _hotplugMonitor.Subscribe(SupportedDeviceFilter, ct).ConfigureAwait(false))
                {
                    if (usbHotplugEvent.Type == UsbHotplugEventType.Arrived)
                        ConnectDevice(usbHotplugEvent.Descriptor);
                    else
                        DisconnectDevice(usbHotplugEvent.Descriptor.DeviceKey);
                }
                _logger.LogDebug("LibUsbDiscovery stopped.");
            }
            catch (OperationCanceledException)
            {
                // Expected :: shutdown requested or discovery disposed
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "LibUsbDiscovery failed. {ErrorType}: {Message}", ex.GetType().Name, ex.Message);
            }
            finally
            {
                Interlocked.Exchange(ref _isRunning, 0);
            }
        }

        private void ConnectDevice(UsbDotNet.Descriptor.IUsbDeviceDescriptor descriptor)
        {
            string serial;
            try
            {
                serial = _usb.GetDeviceSerial(descriptor.DeviceKey);
            }
            catch (UsbException ex) when (ex.Code == UsbResult.ERROR_ACCESS)
            {
                var denied = new LibUsbDeviceDescriptor(descriptor.DeviceKey, descriptor.VendorId, descriptor.ProductId, string.Empty);
                _logger.LogWarning("USB device access denied. VID=0x{VID:X4}, PID=0x{PID:X4}, Key='{Key}'.", descriptor.VendorId, descriptor.ProductId, descriptor.DeviceKey);
                try
                {
                    DeviceAccessDenied?.Invoke(this, new DeviceAccessDeniedEventArgs(denied, DeviceAccessDeniedReason.PermissionNotGranted, ex.Message));
                }
                catch (Exception handlerEx)
                {
                    _logger.LogEventInvokeError(nameof(DeviceAccessDenied), handlerEx);
                }
                return;
            }
            catch (UsbException ex)
            {
                _logger.LogWarning("USB device serial read failed. VID=0x{VID:X4}, PID=0x{PID:X4}, Key='{Key}'. {ErrorMessage}", descriptor.VendorId, descriptor.ProductId, descriptor.DeviceKey, ex.Message);
                return;
            }

            var device = new LibUsbDeviceDescriptor(descriptor.DeviceKey, descriptor.VendorId, descriptor.ProductId, serial);
            // TryAdd drops duplicates: a repeat arrival for a known key raises no events.
            if (!_connectedDevices.TryAdd(descriptor.DeviceKey, device))
                return;

            _logger.LogInformation(
                "USB device connected. ID={DeviceId}, VID=0x{VID:X4}, PID=0x{PID:X4}, Serial='{Serial}'.",
                device.Id, device.VendorId, device.ProductId, device.Serial);
            try
            {
                DeviceConnect?.Invoke(this, new DeviceConnectionEventArgs(device));
            }
            catch (Exception ex)
            {
                _logger.LogEventInvokeError(nameof(DeviceConnect), ex);
            }
        }

        private void DisconnectDevice(string deviceKey)
        {
            // A removal of a device never announced as connected is ignored.
            if (!_connectedDevices.TryRemove(deviceKey, out var device))
                return;

            _logger.LogInformation(
                "USB device disconnected. ID={DeviceId}, VID=0x{VID:X4}, PID=0x{PID:X4}, Serial='{Serial}'.",
                device.Id, device.VendorId, device.ProductId, device.Serial);
            try
            {
                DeviceDisconnect?.Invoke(this, new DeviceConnectionEventArgs(device));
            }
            catch (Exception ex)
            {
                _logger.LogEventInvokeError(nameof(DeviceDisconnect), ex);
            }
        }

        [Obsolete("Method will be removed in SDK version 3.")]
        public void Suspend()
        {
            if (!IsSuspended)
            {
                IsSuspended = true;
                _logger.LogDebug("LibUsbDiscovery suspended.");
            }
        }

        [Obsolete("Method will be removed in SDK version 3.")]
        public void Resume()
        {
            if (IsSuspended)
            {
                IsSuspended = false;
                _logger.LogDebug("LibUsbDiscovery resumed.");
            }
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            _cts?.Cancel();
            // Dispose must not block indefinitely while the discovery loop finishes.
            _discoveryTask?.ContinueWith(_ => { }, TaskScheduler.Default).Wait(TimeSpan.FromSeconds(3));
            _cts?.Dispose();
        }
    }
}
