/*
 * Holds the EventId filter; 0 lets the logger print every event.
 */
namespace RalroTia.Logging
{
    public sealed class HcsConsoleLoggerConfig
    {
        public int EventId { get; set; }
    }
}
