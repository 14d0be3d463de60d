namespace RalroTia.Logging;

/// <summary>A command the ThrottleCommandManager queues; commands with the same UniqueName replace each other.</summary>
internal interface IThrottleCommand
{
    string UniqueName { get; }

    void Execute();
}
