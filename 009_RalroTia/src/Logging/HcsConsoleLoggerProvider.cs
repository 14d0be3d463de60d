/*
 * Hands out one logger per category name, matched case-insensitively, and passes configuration
 * changes on by replacing a shared field that each logger reads through its delegate.
 */
using System;
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;


namespace RalroTia.Logging
{
    [ProviderAlias("HcsConsoleLogger")]
    public sealed class HcsConsoleLoggerProvider : ILoggerProvider
    {
        readonly IDisposable? _onChangeToken;
        HcsConsoleLoggerConfig _currentConfig;

        readonly ConcurrentDictionary<string, HcsConsoleLogger> _loggers =
            new(StringComparer.OrdinalIgnoreCase);

        public HcsConsoleLoggerProvider(IOptionsMonitor<HcsConsoleLoggerConfig> config)
        {
            _currentConfig = config.CurrentValue;
            // Loggers read _currentConfig on each call, so replacing it here reaches existing
            // loggers without recreating them.
            _onChangeToken = config.OnChange(updatedConfig => _currentConfig = updatedConfig);
        }

        public ILogger CreateLogger(string categoryName) =>
            _loggers.GetOrAdd(categoryName, name =>
                new HcsConsoleLogger(categoryName, () => _currentConfig));

        public void Dispose()
        {
            _loggers.Clear();
            _onChangeToken?.Dispose();
        }
    }
}
