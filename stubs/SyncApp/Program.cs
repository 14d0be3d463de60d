// Stand-in sync app program (the real local sync app cannot be had here): serves the sample room of
// SyncAppStandIn.WithSampleRoom() on wss://127.0.0.1:<port> until stopped, for 001 started with GarlanixSync:Port=<port>.
// Command line: --port P (default 9506, the service's default port).
using System.Runtime.InteropServices;

namespace SyncApp;

internal static class Program
{
    private static async Task Main(string[] args)
    {
        var port = args.Length > 1 && args[0] == "--port" ? int.Parse(args[1]) : 9506;
        await using var app = SyncAppStandIn.WithSampleRoom();
        await app.StartAsync(port);
        Console.WriteLine($"Stand-in sync app on wss://127.0.0.1:{app.Port}; Ctrl+C stops it.");
        // Ctrl+C and SIGTERM end the program (the web host's own console lifetime would otherwise swallow them while
        // a client is connected).
        var stopped = new TaskCompletionSource();
        using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, Stop);
        using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, Stop);
        await stopped.Task;

        void Stop(PosixSignalContext context)
        {
            context.Cancel = true;
            stopped.TrySetResult();
        }
    }
}
