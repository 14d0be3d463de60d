/*
 * Writes each log entry as one console line: local time, thread id, an ANSI-coloured
 * five-character level, the category padded or cut to 60 characters, the async id fitted to 36
 * characters, then the message. Configuration is read through a delegate on every call, so a
 * changed EventId filter applies at once without creating new loggers. A static lock serialises
 * writes across all instances, so the header and exception lines of one entry do not interleave
 * with another entry's.
 */
using System;
using System.Threading;
using Microsoft.Extensions.Logging;


namespace RalroTia.Logging
{
    public sealed class HcsConsoleLogger : ILogger
    {
        static readonly Lock ConsoleWriteLock = new();

        readonly string _name;
        readonly Func<HcsConsoleLoggerConfig> _config;
        readonly ConsoleColor _defaultColor;

        public HcsConsoleLogger(string name, Func<HcsConsoleLoggerConfig> config)
        {
            _name = name;
            _config = config;
            _defaultColor = Console.ForegroundColor;
        }

        public IDisposable BeginScope<TState>(TState state) => null;
        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception,
            Func<TState, Exception, string> formatter)
        {
            HcsConsoleLoggerConfig config = _config();
            // An EventId of 0 lets every event through; any other value keeps only entries with
            // exactly that id.
            if (config.EventId != 0 && config.EventId != eventId.Id) return;

            string reqId = AsyncId.Get() ?? "";
            int threadId = Environment.CurrentManagedThreadId;
            string msg = formatter(state, exception);

            string header = string.Empty;
            header += $"{DateTime.Now:HH:mm:ss.fff} [{threadId,4}] ";
            header += ConsoleColorToAnsi(LevelColor(logLevel));
            header += ShortLevel(logLevel);
            header += "\x1b[0m"; // reset
            // PadLeft followed by [..36] always yields 36 characters: a 10-character id gets 26
            // leading spaces, and a 40-character id keeps only its first 36.
            header += $"  {ShortName(_name)} {reqId.PadLeft(36, ' ')[..36]}    {msg}";

            // The lock is taken only after the line is built, so formatting runs outside it.
            using var _ = ConsoleWriteLock.EnterScope();
            Console.WriteLine(header);
            if (exception != null) Console.WriteLine(exception);
        }

        /// <summary>
        /// This is an instance method because None and unknown levels fall back to the console
        /// colour captured in the constructor; ConsoleColorToAnsi turns that colour into an escape
        /// code, and any colour it does not list becomes a reset.
        /// </summary>
        ConsoleColor LevelColor(LogLevel level) =>
            level switch
            {
                LogLevel.Trace => ConsoleColor.Gray,
                LogLevel.Debug => ConsoleColor.DarkGray,
                LogLevel.Information => ConsoleColor.Cyan,
                LogLevel.Warning => ConsoleColor.Yellow,
                LogLevel.Error => ConsoleColor.Red,
                LogLevel.Critical => ConsoleColor.DarkRed,
                LogLevel.None => _defaultColor,
                _ => _defaultColor
            };

        static string ConsoleColorToAnsi(ConsoleColor color) =>
            color switch
            {
                ConsoleColor.Black => "\x1b[30m",
                ConsoleColor.DarkBlue => "\x1b[34m",
                ConsoleColor.DarkGreen => "\x1b[32m",
                ConsoleColor.DarkCyan => "\x1b[36m",
                ConsoleColor.DarkRed => "\x1b[31m",
                ConsoleColor.DarkMagenta => "\x1b[35m",
                ConsoleColor.DarkYellow => "\x1b[33m",
                ConsoleColor.Gray => "\x1b[37m",
                ConsoleColor.DarkGray => "\x1b[90m",
                ConsoleColor.Blue => "\x1b[94m",
                ConsoleColor.Green => "\x1b[92m",
                ConsoleColor.Cyan => "\x1b[96m",
                ConsoleColor.Red => "\x1b[91m",
                ConsoleColor.Magenta => "\x1b[95m",
                ConsoleColor.Yellow => "\x1b[93m",
                ConsoleColor.White => "\x1b[97m",
                _ => "\x1b[0m"
            };

        static string ShortLevel(LogLevel level) =>
            level switch
            {
                LogLevel.Trace => "TRACE",
                LogLevel.Debug => "DEBUG",
                LogLevel.Information => "INFO ",
                LogLevel.Warning => "WARN ",
                LogLevel.Error => "ERROR",
                LogLevel.Critical => "CRIT ",
                LogLevel.None => "NONE ",
                _ => "?????"
            };

        /// <summary>
        /// With both limits at 60, a 20-character name is right-padded to 60 and an 80-character
        /// name keeps its last 60 characters.
        /// </summary>
        static string ShortName(string name, int minLength = 60, int maxLength = 60)
        {
            if (name.Length < minLength) return name.PadRight(minLength);
            if (name.Length > maxLength) return name[^maxLength..]; // last N chars
            return name;
        }
    }
}
