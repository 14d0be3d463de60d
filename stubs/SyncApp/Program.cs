// Stand-in sync app program (the real local sync app cannot be had here): serves the sample room of
// SyncAppStandIn.WithSampleRoom() on wss://127.0.0.1:<port> until stopped, for 001 started with GarlanixSync:Port=<port>.
// Command line: --port P (default 9506, the service's default port).
namespace SyncApp;

internal static class Program
{
    private static async Task Main(string[] args)
    {
        var port = args.Length > 1 && args[0] == "--port" ? int.Parse(args[1]) : 9506;
        await using var app = SyncAppStandIn.WithSampleRoom();
        await app.StartAsync(port);
        Console.WriteLine($"Stand-in sync app on wss://127.0.0.1:{app.Port}; Ctrl+C stops it.");
        var stopped = new TaskCompletionSource();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stopped.TrySetResult(); };
        AppDomain.CurrentDomain.ProcessExit += (_, _) => stopped.TrySetResult();
        await stopped.Task;
    }
}
