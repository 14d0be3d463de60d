/*
 * Holds one process-wide logger factory that every CreateLogger call goes through. The first
 * Initialize call installs its factory. If a logger is requested before any Initialize call, a
 * lazily built default factory that writes through the test logger provider is installed instead.
 * A later Initialize may still replace that default, but only once. A different factory is
 * rejected with ArgumentException when _strictMode is set; otherwise the conflict is only logged
 * at trace level.
 */
using System.Collections.Concurrent;
using Obrotec.Logging.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Obrotec.Logging;

public static class LogFactory
{
    /// <summary>
    /// Null until Initialize runs or the first logger is requested; it is only ever swapped through
    /// Interlocked.CompareExchange.
    /// </summary>
    private static volatile ILoggerFactory? _loggerFactory;

    /// <summary>
    /// Lazy builds this default factory at most once, even when several threads ask for it at the
    /// same time.
    /// </summary>
    private static readonly Lazy<ILoggerFactory> DefaultLoggerfactory = new(() =>
    {
        var loggerFactory = new LoggerFactory();
        loggerFactory.AddProvider(new TestLoggerProvider());
        return loggerFactory;
    });

    private static bool _strictMode;

    public static void Initialize(ILoggerFactory loggerFactory)
    {
        if (loggerFactory is NullLoggerFactory && _strictMode)
            throw new ArgumentException("NullLoggerFactory not allowed in strict mode");

        // Installs the factory only if the slot is still empty; prev is the value the slot held
        // before the call.
        var prev = Interlocked.CompareExchange(ref _loggerFactory, loggerFactory, null);
        if (prev is null)
        {
            loggerFactory.CreateLogger("LogFactory").LogDebug("LogFactory initialized with factory {Factory}", loggerFactory.GetHashCode());
            return;
        }

        if (ReferenceEquals(prev, loggerFactory))
        {
            loggerFactory.CreateLogger("LogFactory").LogTrace("LogFactory already initialized with this factory {Factory}", loggerFactory.GetHashCode());
            return;
        }

        // Second chance for an Initialize that arrives after loggers were already requested: the
        // swap succeeds only if the slot still holds the default factory. Loggers already created
        // from the default factory keep writing through it.
        prev = Interlocked.CompareExchange(ref _loggerFactory, loggerFactory, DefaultLoggerfactory.Value);
        if (!ReferenceEquals(prev, DefaultLoggerfactory.Value))
        {
            var message = $"LogFactory already initialized with a different factory ({prev.GetHashCode()}).";

            if (_strictMode)
                throw new ArgumentException(message);

            // The conflict is logged through both factories, so it appears in the output of each.
            prev.CreateLogger("LogFactory").LogTrace("{}", message);
            loggerFactory.CreateLogger("LogFactory").LogTrace("{}", message);

            return;
        }

        loggerFactory.CreateLogger("LogFactory").LogDebug("Default LogFactory replaced with factory {Factory}", loggerFactory.GetHashCode());
    }

    public static ILoggerFactory GetFactory() => GetFactoryInternal();

    internal static ILoggerFactory GetFactoryInternal()
    {
        // Without a prior Initialize, the default factory is installed here; CompareExchange makes
        // concurrent first callers all get the same factory.
        var prev = Interlocked.CompareExchange(ref _loggerFactory, DefaultLoggerfactory.Value, null);
        if (prev is null)
        {
            DefaultLoggerfactory.Value.CreateLogger("LogFactory").LogDebug("LogFactory initialized with factory {Hash}", DefaultLoggerfactory.Value.GetHashCode());
            return DefaultLoggerfactory.Value;
        }

        return prev;
    }

    public static ILogger<T> CreateLogger<T>() where T : notnull => GetFactoryInternal().CreateLogger<T>();

    /// <summary>
    /// The category is the type's full name, with the short name used when FullName is null.
    /// </summary>
    public static ILogger CreateLogger(Type type) => GetFactoryInternal().CreateLogger(type.FullName ?? type.Name);

    public static ILogger CreateLogger(string categoryName) => GetFactoryInternal().CreateLogger(categoryName);
}
