/*
 * Tracks USB cameras reported by a camera USB client monitor and exposes them as device wrappers
 * keyed by id. Connect events from the client monitor are turned into a wrapper chosen by device
 * model, stored, and announced through DeviceConnected. Disconnect events remove the entry,
 * dispose its client and raise DeviceDisconnected. A reconnect with a known id first goes through
 * that removal path. Start records the session and starts the client monitor, and Dispose disposes
 * the client monitor and detaches the connect and disconnect handlers.
 */
using Obrotec.Device.Client.Usb;
using Obrotec.Device.Client.Usb.HLink;
using Obrotec.Device.Client.Usb.Monitoring;
using Obrotec.Device.Discovery.Usb;
using Obrotec.Device.Model;
using Obrotec.Device.Model.Events;
using Obrotec.Logging;
using Obrotec.Logging.Extensions;
using Obrotec.Sdk.Devices;
using Obrotec.Sdk.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;

namespace Obrotec.Sdk;

public sealed class UsbDeviceMonitor : IUsbDeviceMonitor, IDeviceMonitor
{
    public event EventHandler<DeviceAccessDeniedEventArgs>? DeviceAccessDenied;
    public event EventHandler<DeviceConnectionChangeEventArgs>? DeviceConnected;
    public event EventHandler<DeviceConnectionChangeEventArgs>? DeviceDisconnected;

    private readonly ILogger _logger;
    private readonly ICameraUsbClientMonitor _usbClientMonitor;
    private readonly Type _discoveryType;
    /// <summary>
    /// Concurrent dictionary, so the event handlers and GetDevices can add, remove and read entries
    /// without a lock.
    /// </summary>
    private readonly ConcurrentDictionary<string, IUsbDevice> _devices = [];

    private SdkSession _session;
    private bool _disposedValue;

    public UsbDeviceMonitor(IUsbDiscovery discovery, ICameraUsbClientMonitor usbClientMonitor)
        : this(null, discovery, usbClientMonitor)
    {
    }

    public UsbDeviceMonitor(ILoggerFactory? loggerFactory, IUsbDiscovery discovery, ICameraUsbClientMonitor usbClientMonitor)
    {
        if (loggerFactory != null)
        {
            LogFactory.Initialize(loggerFactory);
        }
        _logger = LogFactory.CreateLogger<UsbDeviceMonitor>();
        _logger.LogTrace("UsbDeviceMonitor created.");
        _discoveryType = discovery.GetType();
        _usbClientMonitor = usbClientMonitor;
        // Access-denied events are forwarded unchanged, except that this monitor becomes the
        // sender.
        _usbClientMonitor.DeviceAccessDenied += (s, e) => DeviceAccessDenied?.Invoke(this, e);
        _usbClientMonitor.DeviceConnected += OnClientConnected;
        _usbClientMonitor.DeviceDisconnected += OnClientDisconnected;
    }

    public async Task Start(SdkSession session, CancellationToken ct = default)
    {
        _session = session;
        // The Sdk awaits this task as the startup of this monitor.
        await _usbClientMonitor.Start(session).ConfigureAwait(false);
    }

    public ISet<IDevice> GetDevices()
    {
        _logger.LogTrace("GetDevices called, count {DeviceCount}.", _devices.Count);
        // Returns an immutable snapshot, so devices connecting or disconnecting later do not
        // change a set the caller already holds.
        return _devices.Values.ToImmutableHashSet<IDevice>();
    }

    [Obsolete("Method will be removed in SDK version 3.")]
    public void Suspend()
    {
        _usbClientMonitor.Suspend();
        _logger.LogDebug("UsbDeviceMonitor suspended.");
    }

    [Obsolete("Method will be removed in SDK version 3.")]
    public void Resume()
    {
        _usbClientMonitor.Resume();
        _logger.LogDebug("UsbDeviceMonitor resumed.");
    }

    private void OnClientConnected(object? sender, CameraUsbClientConnectedEventArgs e)
    {
        // When an id connects again, the old wrapper is removed and DeviceDisconnected is raised
        // before the new one is added; if another thread removed it first, TryRemove fails and
        // this connect is dropped.
        if (_devices.TryGetValue(e.Id, out var existing))
        {
            if (!RemoveAndDisconnectDevice(existing.Id))
            {
                _logger.LogWarning("Could not remove existing device '{DeviceId}'.", existing.Id);
                return;
            }
            _logger.LogDebug("Removed monitored device: '{DeviceId}'.", existing.Id);
        }

        try
        {
            // CreateDevice throws for UsbToPoE, Unknown or unlisted models; the catch below logs a
            // warning and no device is stored or announced.
            var device = CreateDevice(e);
            // Fails if an entry with the same id was added in the meantime; the new wrapper's
            // client is then disposed and no event is raised.
            if (_devices.TryAdd(device.Id, device))
            {
                _logger.LogDebug("New monitored device: '{DeviceId}'.", device.Id);
                try { DeviceConnected?.Invoke(this, new DeviceConnectionChangeEventArgs(device)); }
                catch (Exception ex) { _logger.LogEventInvokeError(nameof(DeviceConnected), ex); }
            }
            else
            {
                _logger.LogWarning("Could not add device '{DeviceId}' to monitored devices.", e.Id);
                device.Client.Dispose();
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not connect to device '{DeviceId}'.", e.Id);
        }
    }

    /// <summary>
    /// Model decides the device wrapper; UsbToPoE and Unknown are recognised but refused, and any
    /// model not listed throws SwitchExpressionException.
    /// </summary>
    private IUsbDevice CreateDevice(CameraUsbClientConnectedEventArgs e) => e.Model switch
    {
        DeviceModel.UsbAdapter or
        DeviceModel.S1 or
        DeviceModel.L1 or
        DeviceModel.Crew
            => new UsbAdapterDevice(HLinkConfig.Default, e.Client, this),

        DeviceModel.IQ or
        DeviceModel.IQwithMic or
        DeviceModel.Canvas or
        DeviceModel.One or
        DeviceModel.OneWithMic
            => new IqCameraDevice(HLinkConfig.Default, e.Client, this),

        DeviceModel.C1 or
        DeviceModel.C1MTR
            => new UsbV2Device(HLinkConfig.Default, e.Client, this),

        DeviceModel.UsbToPoE or
        DeviceModel.Unknown
            => throw new NotImplementedException($"USB device type '{e.Model}' not supported."),
    };

    /// <summary>
    /// Returns true only when this call removed the entry; the client is disposed before
    /// DeviceDisconnected, so subscribers receive a wrapper whose client is already disposed.
    /// </summary>
    private bool RemoveAndDisconnectDevice(string deviceId)
    {
        _logger.LogDebug("Removing monitored device: {DeviceId}.", deviceId);
        if (_devices.TryRemove(deviceId, out var device))
        {
            device.Client.Dispose();
            try { DeviceDisconnected?.Invoke(this, new DeviceConnectionChangeEventArgs(device)); }
            catch (Exception ex) { _logger.LogEventInvokeError(nameof(DeviceDisconnected), ex); }
            return true;
        }
        return false;
    }

    private void OnClientDisconnected(object? sender, CameraUsbClientDisconnectedEventArgs e)
    {
        // An id that is not tracked makes RemoveAndDisconnectDevice return false, which is ignored
        // here.
        RemoveAndDisconnectDevice(e.Id);
    }

    public void Dispose()
    {
        // Repeat calls return at once.
        if (_disposedValue) return;
        _disposedValue = true;
        _usbClientMonitor.Dispose();
        _usbClientMonitor.DeviceConnected -= OnClientConnected;
        _usbClientMonitor.DeviceDisconnected -= OnClientDisconnected;
        _logger.LogTrace("UsbDeviceMonitor disposed.");
    }
}
