using Obrotec.Device.Discovery.IP.Models;
using Obrotec.Device.Model.Events;
using Obrotec.Logging.Extensions;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Obrotec.Device.Discovery.IP
{
    /// <summary>
    /// Base for one discovery run at a time: Start clears state, calls DiscoverAsync and returns a
    /// snapshot of the devices found, keyed by IP address.
    /// </summary>
    public abstract class Discovery : IDiscovery, IDisposable
    {
        /// <summary>
        /// The IP devices descriptors for the discovered devices.
        /// </summary>
        protected ConcurrentDictionary<IPAddress, IpDeviceDescriptor> DiscoveredDevices { get; private set; }
        /// <summary>
        /// Cancellation token source.
        /// </summary>
        protected CancellationTokenSource Cts { get; set; }
        protected int ProbeIdSeed { get; set; }



        /// <summary>
        /// Static, so the running flag is shared by every Discovery instance in the process, not
        /// per instance: only one derived discovery of any type can run at once.
        /// </summary>
        private static int isRunning = default;
        private int isRunningHere = default;
        private readonly Type actualType;

        /// <summary>
        /// Default discovery options for devices, exposed with Link-Local (169.254.x.x/16).
        /// </summary>
        public const DiscoveryOptions DEFAULT_DISCOVERY_OPTIONS = DiscoveryOptions.ObrotecDevicesOnly | DiscoveryOptions.IPv4 | DiscoveryOptions.LinkLocalOnly;
        public const int DEFAULT_REPROBE_AFTER_S = 10;
        private bool isSuspended = true;
        public bool IsSuspended
        {
            get { return isSuspended; }
            private set { isSuspended = value; }
        }

        protected Microsoft.Extensions.Logging.ILogger<Discovery> _logger = Obrotec.Logging.LogFactory.CreateLogger<Discovery>();
        protected readonly ISet<string> RunOnceIgnoreList;
        public event EventHandler<DeviceConnectionEventArgs> DeviceConnect;
        public event EventHandler<DeviceConnectionEventArgs> DeviceUpdate;
        [Obsolete("Use DeviceConnect event instead. Event will be removed in SDK version 3.")]
        public event EventHandler<IDiscoveredDevice> DeviceFound;
        [Obsolete("Use DeviceConnect event instead. Event will be removed in SDK version 3.")]
        public event EventHandler<IDiscoveredDevice> DeviceUpdated;

        protected Discovery(Type actualType)
        {
            this.actualType = actualType;
            DiscoveredDevices = new ConcurrentDictionary<IPAddress, IpDeviceDescriptor>();
            RunOnceIgnoreList = new System.Collections.Generic.HashSet<string>();
        }

        // We insist on using "locked", explicit interface implementation for `IDiscovery`
        // so that devs can't accidentally start a `Discovery` derived class twice.
        async Task<IImmutableDictionary<IPAddress, IDiscoveredDevice>> IDiscovery.Start(DiscoveryOptions discoveryOptions, int reprobeAfterSeconds, int millisecondTimeout, CancellationToken ct)
        {
            _logger.LogTrace("Starting {DiscoveryType}.", actualType.Name);

            // Atomic claim of the running flag; a second Start while running throws instead of
            // sharing state with the first run.
            if (Interlocked.Exchange(ref isRunning, 1) != 0)
            {
                _logger.LogDebug("{DiscoveryType} is already running, thread {ThreadId} async start request denied.", actualType.Name, Environment.CurrentManagedThreadId);
                throw new AlreadyStartedException(actualType.Name + " has already been started.");
            }

            try
            {
                IsSuspended = false;
                // Linked to the caller's token so either the caller or Stop can cancel; -1 means
                // no timeout.
                Cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                if (millisecondTimeout != -1)
                {
                    Cts.CancelAfter(millisecondTimeout);
                }
                Interlocked.Exchange(ref isRunningHere, 1);
                // A fresh seed per run, and the ignore list and device map are cleared so results
                // from an earlier run don't carry over.
                ProbeIdSeed = new Random().Next();
                RunOnceIgnoreList.Clear();
                DiscoveredDevices.Clear();
                _logger.LogInformation("{DiscoveryType} started (seed={ProbeIdSeed}).", actualType.Name, ProbeIdSeed);

                await DiscoverAsync(reprobeAfterSeconds, discoveryOptions).ConfigureAwait(false);
            }
            finally
            {
                // Always releases the flag, even when DiscoverAsync throws or is cancelled, so
                // Start can be called again.
                Interlocked.Exchange(ref isRunningHere, 0);
                Interlocked.Exchange(ref isRunning, 0);
                _logger.LogDebug("{DiscoveryType} stopped.", actualType.Name);
            }
            // Devices found during the run are returned as a snapshot that later changes to the
            // map don't affect.
            return DiscoveredDevices.ToImmutableDictionary((kv) => kv.Key, (kvp) => kvp.Value as IDiscoveredDevice);
        }

        /// <summary>
        /// Suspend discovery, meaning device discovery will timeout until resumed again by another call to this.
        /// Call <see cref="Resume"/> to resume discovery.
        /// </summary>
        public void Suspend()
        {
            // Suspend and Resume change nothing unless a run is in progress, so a later Start
            // still begins unsuspended.
            if (!IsSuspended && IsRunning())
            {
                IsSuspended = true;
                _logger.LogDebug("{DiscoveryType} suspended.", actualType.Name);
            }
        }

        /// <summary>
        /// Resume discovery if <see cref="Suspend"/> has been called previously.
        /// </summary>
        public void Resume()
        {
            if (IsSuspended && IsRunning())
            {
                IsSuspended = false;
                _logger.LogDebug("{DiscoveryType} resumed.", actualType.Name);
            }
        }

        /// <summary>
        /// Waits until either Stop is called, the discovery has returned or ct is cancelled.
        /// Waits until discovery has stopped, either by user interaction or automatically after
        /// finding a device. This method returns immediately if the FIND operation has not been started.
        /// </summary>
        /// <remarks>Can be called asynchronously with you choosing when to await it.</remarks>
        /// <param name="ct">The cancel token</param>
        /// <returns>A task that indicates the discovery has stopped if it has not already done so.</returns>
        async Task IDiscovery.Stop(CancellationToken ct)
        {
            _logger.LogDebug("{DiscoveryType} stop requested.", actualType.Name);
            // Only a run started by this instance is waited on.
            if (Interlocked.CompareExchange(ref isRunningHere, 0, 0) == 1)
            {
                Cts?.Cancel();
                // Polls until Start's finally clears the flag; the delay reuses
                // DEFAULT_REPROBE_AFTER_S as milliseconds, so it checks about every 10 ms.
                while (Interlocked.CompareExchange(ref isRunningHere, 0, 0) == 1)
                {
                    await Task.Delay(DEFAULT_REPROBE_AFTER_S, ct).ConfigureAwait(false);
                }
            }
            else
            {
                _logger.LogDebug("{DiscoveryType} not running.", actualType.Name);
            }
        }

        /// <summary>
        /// Checks synchronously whether the camera discovery service is currently running
        /// or not.
        /// </summary>
        /// <returns>
        /// A boolean determining if the camera discovery is running.
        /// </returns>
        public bool IsRunning()
        {
            // CompareExchange with equal values is used as an atomic read of the shared flag.
            return Interlocked.CompareExchange(ref isRunning, 0, 0) > 0;
        }

        /// <summary>
        /// Restarting discovery resets the list of discovered devices and any sent probes
        /// with the intent of allowing for discovery to start anew. <see cref="DeviceUpdated"/>
        /// event is not guaranteed to be fired after <see cref="DeviceFound"/> event.
        ///
        /// Calling restart by itself has no effect.
        ///
        /// To resume discovery after <see cref="Suspend"/>
        /// has been called, use <see cref="Resume"/> instead.
        /// </summary>
        /// <returns>true if a new round of discovery has started.</returns>
        [Obsolete("Method will be removed in SDK version 3.")]
        public bool Restart()
        {
            // Restart only resets state; it does not call DiscoverAsync again, so the running loop
            // sees the cleared map and new seed.
            if (IsRunning())
            {
                Random r = new Random();
                RunOnceIgnoreList.Clear();
                DiscoveredDevices.Clear();
                ProbeIdSeed = r.Next();
                IsSuspended = false;
                _logger.LogDebug("{DiscoveryType} restarted.", actualType.Name);
                return true;
            }
            return false;
        }

        [Obsolete("Method will be removed in SDK version 3.")]
        public IImmutableDictionary<IPAddress, IDiscoveredDevice> GetDiscoveredDevices()
        {
            return DiscoveredDevices.ToImmutableDictionary((kv) => kv.Key, (kvp) => kvp.Value as IDiscoveredDevice);
        }

        protected void HandleDiscoveredDevice(IpDeviceDescriptor device)
        {
            // None and Loopback are dropped; the log for them is written once per address through
            // the run-once list.
            if (device.IPAddress.Equals(IPAddress.None) || device.IPAddress.Equals(IPAddress.Loopback))
            {
                RunOnceThenIgnore(() => _logger.LogDebug("{DiscoveryType} device with invalid address found and discarded. IP={IpAddress}, MAC={MacAddress}, Serial={Serial}.", actualType.Name, device.IPAddress, device.MacAddress, device.Serial), device.IPAddress, "InvalidAddress");
                return;
            }
            // TryAdd decides first-seen versus update, so DeviceConnect fires once per address per
            // run.
            if (DiscoveredDevices.TryAdd(device.IPAddress, device))
            {                
                _logger.LogDebug("{DiscoveryType} device found. IP={IpAddress}, MAC={MacAddress}, Serial={Serial}.", actualType.Name, device.IPAddress, device.MacAddress, device.Serial);
                // Exceptions thrown by subscribers are logged and swallowed so one bad handler
                // can't end discovery.
                try
                {
                    DeviceConnect?.Invoke(this, new DeviceConnectionEventArgs(device));
                    DeviceFound?.Invoke(this, device);
                }
                catch (Exception e)
                {
                    _logger.LogEventInvokeError(nameof(DeviceConnect), e);
                }
            }
            else
            {
                // Replaces the stored descriptor with the new one but keeps the original FirstSeen
                // time.
                var saved = DiscoveredDevices.AddOrUpdate(device.IPAddress, device, (key, oldValue) => device.WithFirstSeen(oldValue.FirstSeen));

                try
                {
                    DeviceUpdate?.Invoke(this, new DeviceConnectionEventArgs(saved));
                    DeviceUpdated?.Invoke(this, saved);
                }
                catch (Exception e)
                {
                    _logger.LogEventInvokeError(nameof(DeviceUpdate), e);
                }
            }
        }

        /// <summary>
        /// Runs the action only the first time a given address and message ID pair is seen; null
        /// and None addresses never run it.
        /// </summary>
        protected void RunOnceThenIgnore(Action action, IPAddress ip, string messageId)
        {
            if (ip != null && !ip.Equals(IPAddress.None))
            {               
                if (!RunOnceIgnoreList.Contains($"{ip}_{messageId}"))
                {
                    RunOnceIgnoreList.Add($"{ip}_{messageId}");
                    action.Invoke();
                }
            }
        }

        /// <summary>
        /// Removing the key lets the same message run again for that address.
        /// </summary>
        protected void RunOnceClear(IPAddress ip, string messageId)
        {
            if (ip != null)
            {
                RunOnceIgnoreList.Remove($"{ip}_{messageId}");               
            }
        }
        
        /// <summary>
        /// Implemented by each discovery type; should return when Cts is cancelled so Start can
        /// release the running flag.
        /// </summary>
        protected abstract Task DiscoverAsync(int reprobeAfterSeconds, DiscoveryOptions discoveryOptions);

        public abstract void Dispose();
    }
}
