/*
 * Formats each entry as a single line and passes it to the writer for the current async flow;
 * entries are dropped when no writer is set. The line holds the time, the process id in hex, the
 * thread id, the level, a category padded to a fixed width, any active scopes and the formatted
 * message.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using Microsoft.Extensions.Logging;

namespace Obrotec.Logging;

internal sealed class TestLogger : ILogger
{
    internal IExternalScopeProvider _scopeProvider;
    private readonly bool _failOnWarn;
    private readonly string _name;

    public TestLogger(string name, IExternalScopeProvider scopeProvider, bool failOnWarn = false)
    {
        _name = name;
        _scopeProvider = scopeProvider;
        _failOnWarn = failOnWarn;
    }

    public IDisposable BeginScope<TState>(TState state) where TState : notnull => _scopeProvider.Push(state);

    /// <summary>
    /// Every level counts as enabled, so the check in Log never returns early and Trace entries are
    /// written too.
    /// </summary>
    public bool IsEnabled(LogLevel logLevel) => true;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        if (!IsEnabled(logLevel))
        {
            return;
        }

        var writer = TestWriters.GetWriter();
        if (writer is null)
        {
            return;
        }

        var callee = "T";
        var ctid = Environment.CurrentManagedThreadId;
        var pid = Environment.ProcessId;

        var logBuilder = new StringBuilder();

        // Example: an Information entry at 14:03:07.125 in process 0x1A2B on thread 7 gives
        // "14:03:07.125 [1A2B] [ 7]   [INFO] ] [T] ". The six-character "[INFO]" is right-aligned
        // to width 8, and callee is "T", so the bracket is "]".
        logBuilder.Append(CultureInfo.InvariantCulture, $"{DateTime.Now:HH:mm:ss.fff} [{pid:X4}] [{ctid,2}] {ShortLevel(logLevel),8} {(callee == "T" ? "]" : ")")} [{callee}] ");
        logBuilder.Append(CultureInfo.InvariantCulture, $"{ShortName(_name)} >  ");

        var scopeBuilder = new StringBuilder();

        // Each active scope is followed by ": ", so two scopes give something like "Req42: Step1:
        // message".
        _scopeProvider.ForEachScope<StringBuilder>((scope, builder) => builder.Append(scope).Append(": "), scopeBuilder);
        if (scopeBuilder.Length > 0)
        {
            logBuilder.Append(scopeBuilder);
        }

        logBuilder.Append(formatter(state, exception));

        var outString = logBuilder.ToString();

        // If listener is disposed by the time this log statement is triggered,
        // it can swallow an expected ObjectDisposedException that would cause test failure.
        // https://github.com/dotnet/corefx/issues/24388
        try
        {
            // An InvalidOperationException from the writer is swallowed. Any other exception is
            // printed to the console and rethrown.
            writer(outString);
        }
        catch (InvalidOperationException)
        { }
        catch (Exception e)
        {
            System.Console.WriteLine(e.ToString());
            throw;
        }

        // fail on warnings when requested
        if (_failOnWarn)
        {
            // With _failOnWarn, a Warning or higher entry fails the Trace.Assert after the line
            // has been written.
            System.Diagnostics.Trace.Assert(logLevel < LogLevel.Warning);
        }
    }

    private static string ShortLevel(LogLevel level) => level switch
    {
        LogLevel.Trace => "[TRACE]",
        LogLevel.Debug => "[DEBUG]",
        LogLevel.Information => "[INFO]",
        LogLevel.Warning => "[WARN]",
        LogLevel.Error => "[ERROR]",
        LogLevel.Critical => "[CRIT]",
        LogLevel.None => "[NONE]",
        _ => "[????]"
    };

    /// <summary>
    /// With the defaults, every result is 52 characters wide. A name shorter than 50 is bracketed
    /// and left-padded, so "Foo" becomes 47 spaces followed by "[Foo]". A longer name keeps only
    /// its last 50 characters.
    /// </summary>
    private static string ShortName(string name, int minLength = 50, int maxLength = 50)
    {
        if (name.Length < minLength)
        {
            name = "[" + name + "]";
            return name.PadLeft(minLength + 2);
        }
        else if (name.Length > maxLength)
        {
            return "[" + name[^maxLength..] + "]";
        }
        else
        {
            return "[" + name + "]";
        }
    }
}
