using System;
using System.Diagnostics;
using Obrotec.Device.Model;
using Obrotec.Device.Model.Extensions;
using Microsoft.Extensions.Logging;

namespace Obrotec.Device.Client.Usb.Helpers
{
    /// <summary>
    /// Times an operation from construction to Dispose, and then logs the elapsed time at Debug, or
    /// at slowLevel when it took longer than thresholdMs (a threshold of zero or less means none).
    /// </summary>
    internal sealed class DebugTimeElapsedLogger : IDisposable
    {
        private readonly ILogger _logger;
        private readonly LogLevel _slowLevel;
        private readonly int _thresholdMs;
        private readonly string _operation;
        private readonly string _device;
        private readonly SdkSession _session;
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        public DebugTimeElapsedLogger(ILogger logger, LogLevel slowLevel, int thresholdMs, string operation, string device, SdkSession session)
        {
            _logger = logger;
            _slowLevel = slowLevel;
            _thresholdMs = thresholdMs;
            _operation = operation;
            _device = device;
            _session = session;
        }

        public void Dispose()
        {
            _stopwatch.Stop();
            var elapsed = _stopwatch.ElapsedMilliseconds;
            var level = _thresholdMs > 0 && elapsed > _thresholdMs ? _slowLevel : LogLevel.Debug;
            _logger.Log(level, "{DeviceId}: {Operation} completed after {Elapsed} ms. {SessionInfo}.",
                _device, _operation, elapsed, _session.GetSessionInfo());
        }
    }
}
