/*
 * Creates one cached TestLogger per category, handing each the scope provider held in a static
 * field.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace Obrotec.Logging;

internal sealed class TestLoggerProvider : ILoggerProvider, ISupportExternalScope
{
    private static IExternalScopeProvider _externalScopeProvider = new LoggerExternalScopeProvider();

    /// <summary>
    /// Keys ignore case, so "App" and "app" share one logger, named with whichever casing was
    /// requested first.
    /// </summary>
    private readonly ConcurrentDictionary<string, TestLogger> _loggers = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The field is static, so this affects loggers created later by every provider instance;
    /// existing loggers keep their provider.
    /// </summary>
    void ISupportExternalScope.SetScopeProvider(IExternalScopeProvider externalScopeProvider) => _externalScopeProvider = externalScopeProvider;

    public ILogger CreateLogger(string categoryName) => _loggers.GetOrAdd(categoryName, name => new TestLogger(categoryName, _externalScopeProvider));

    public void Dispose() { }
}
