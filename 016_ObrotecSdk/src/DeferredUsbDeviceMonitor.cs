/*
 * Builds the real USB device monitor from a factory only when Start runs, then forwards its three
 * device events with this wrapper as sender. Suspend and Resume calls made before Start are stored
 * in a flag and applied to the inner monitor as soon as it is resolved. If the inner Start throws,
 * the handlers are removed and no inner monitor stays attached. GetDevices returns an empty set
 * until an inner monitor is attached, and Dispose unhooks and disposes it.
 */
using System;
using System.Collections.Generic;
using Obrotec.Device.Model;
using Obrotec.Device.Model.Events;
using Obrotec.Sdk.Models;
using Microsoft.Extensions.Logging;

namespace Obrotec.Sdk
{
    /// <summary>
    /// Defers the construction of the underlying <see cref="IUsbDeviceMonitor"/> until <see cref="Start"/> is called.
    /// </summary>
    public sealed class DeferredUsbDeviceMonitor : IUsbDeviceMonitor
    {
        private readonly Func<IUsbDeviceMonitor> _resolveInner;
        private readonly ILogger _logger;
        private IUsbDeviceMonitor _inner;
        /// <summary>
        /// Holds the last Suspend/Resume choice so a monitor resolved later begins in that state;
        /// it defaults to false, so with no earlier call the inner monitor gets Resume.
        /// </summary>
        private bool _suspended;
        private bool _disposedValue;

        public event EventHandler<DeviceAccessDeniedEventArgs> DeviceAccessDenied;
        public event EventHandler<DeviceConnectionChangeEventArgs> DeviceConnected;
        public event EventHandler<DeviceConnectionChangeEventArgs> DeviceDisconnected;

        public DeferredUsbDeviceMonitor(Func<IUsbDeviceMonitor> resolveInner, ILogger<DeferredUsbDeviceMonitor> logger)
        {
            _resolveInner = resolveInner ?? throw new ArgumentNullException(nameof(resolveInner));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _logger.LogTrace("DeferredUsbDeviceMonitor created.");
        }

        /// <summary>
        /// Resolves the underlying monitor and starts it.
        /// May only be called once per instance.
        /// </summary>
        public async System.Threading.Tasks.Task Start(SdkSession session, System.Threading.CancellationToken ct = default)
        {
            // _inner is set here before the await, so a second Start made while this one is still
            // pending fails the already-started check.
            var inner = ResolveAndAttachInner();
            try
            {
                await inner.Start(session, ct).ConfigureAwait(false);
            }
            catch
            {
                // Unhooks the events and clears _inner so nothing more is forwarded and GetDevices
                // falls back to empty; throw keeps the original stack trace.
                DetachInner(inner);
                throw;
            }
        }

        private IUsbDeviceMonitor ResolveAndAttachInner()
        {
            // The disposed check comes first, so after Dispose a call throws
            // ObjectDisposedException even if a monitor was started.
            ObjectDisposedException.ThrowIf(_disposedValue, this);
            if (_inner != null)
            {
                throw new InvalidOperationException("DeferredUsbDeviceMonitor has already started.");
            }
            var inner = _resolveInner();
            // Exactly one of Suspend or Resume is always called, so the new monitor matches the
            // stored flag whatever its own default is.
            if (_suspended)
            {
                inner.Suspend();
            }
            else
            {
                inner.Resume();
            }
            inner.DeviceAccessDenied += OnInnerDeviceAccessDenied;
            inner.DeviceConnected += OnInnerDeviceConnected;
            inner.DeviceDisconnected += OnInnerDeviceDisconnected;
            // _inner is assigned only after all three subscriptions are in place.
            _inner = inner;
            return inner;
        }

        private void DetachInner(IUsbDeviceMonitor inner)
        {
            inner.DeviceAccessDenied -= OnInnerDeviceAccessDenied;
            inner.DeviceConnected -= OnInnerDeviceConnected;
            inner.DeviceDisconnected -= OnInnerDeviceDisconnected;
            _inner = null;
        }

        public ISet<IDevice> GetDevices()
        {
            // Before Start, or after a failed Start, this yields an empty immutable set instead of
            // null.
            return _inner?.GetDevices() ?? System.Collections.Immutable.ImmutableHashSet<IDevice>.Empty;
        }

        [Obsolete("Method will be removed in SDK version 3.")]
        public void Suspend()
        {
            _suspended = true;
            // Before Start only the flag changes; the monitor created later receives the call in
            // ResolveAndAttachInner.
            _inner?.Suspend();
        }

        [Obsolete("Method will be removed in SDK version 3.")]
        public void Resume()
        {
            _suspended = false;
            _inner?.Resume();
        }

        private void OnInnerDeviceAccessDenied(object sender, DeviceAccessDeniedEventArgs e)
            => DeviceAccessDenied?.Invoke(this, e);

        private void OnInnerDeviceConnected(object sender, DeviceConnectionChangeEventArgs e)
            => DeviceConnected?.Invoke(this, e);

        private void OnInnerDeviceDisconnected(object sender, DeviceConnectionChangeEventArgs e)
            => DeviceDisconnected?.Invoke(this, e);

        public void Dispose()
        {
            // Later calls do nothing; setting the flag first also makes any later Start throw.
            if (!_disposedValue)
            {
                _disposedValue = true;
                if (_inner != null)
                {
                    _inner.DeviceAccessDenied -= OnInnerDeviceAccessDenied;
                    _inner.DeviceConnected -= OnInnerDeviceConnected;
                    _inner.DeviceDisconnected -= OnInnerDeviceDisconnected;
                    _inner.Dispose();
                }
                _logger.LogTrace("DeferredUsbDeviceMonitor disposed.");
            }
        }
    }
}
