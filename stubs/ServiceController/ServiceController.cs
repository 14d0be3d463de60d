// Stand-in for System.ServiceProcess.ServiceController (the Windows service control manager): the members 002 calls.
// The services of this machine are those in Services, each running at start; Stop and Start change its status at
// once. Every call is appended, one line each ("ServiceController Audiosrv Stop", "... WaitForStatus Stopped"), to
// the log the stand-in Windows commands write: $WINDOWS_COMMANDS_LOG, default /tmp/windows-commands.log.
// A service that is not there, a stop of a stopped service and a start of a running one throw
// InvalidOperationException, and WaitForStatus throws TimeoutException when the status does not come in time, as the
// real class does.
namespace System.ServiceProcess;

public enum ServiceControllerStatus
{
    Stopped = 1,
    Running = 4,
}

public class TimeoutException(string message) : SystemException(message);

public class ServiceController(string name) : IDisposable
{
    private static readonly Dictionary<string, ServiceControllerStatus> Services = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Audiosrv"] = ServiceControllerStatus.Running,
        ["AudioEndpointBuilder"] = ServiceControllerStatus.Running,
    };

    public ServiceControllerStatus Status
    {
        get
        {
            Log(nameof(Status));
            lock (Services) return Current();
        }
    }

    public void Stop() => Control(nameof(Stop), ServiceControllerStatus.Running, ServiceControllerStatus.Stopped, $"Cannot stop {name} service on computer '.'.");

    public void Start() => Control(nameof(Start), ServiceControllerStatus.Stopped, ServiceControllerStatus.Running, $"Cannot start service {name} on computer '.'.");

    public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
    {
        Log($"{nameof(WaitForStatus)} {desiredStatus}");
        var deadline = DateTime.UtcNow + timeout;
        while (true)
        {
            lock (Services)
            {
                if (Current() == desiredStatus) return;
            }
            if (DateTime.UtcNow >= deadline) throw new TimeoutException("Time out has expired and the operation has not been completed.");
            Thread.Sleep(250);
        }
    }

    public void Dispose() { }

    private void Control(string call, ServiceControllerStatus from, ServiceControllerStatus to, string refused)
    {
        Log(call);
        lock (Services)
        {
            if (Current() != from) throw new InvalidOperationException(refused);
            Services[name] = to;
        }
    }

    /// <summary>The service's status (caller holds the lock).</summary>
    private ServiceControllerStatus Current() => Services.TryGetValue(name, out var status)
        ? status
        : throw new InvalidOperationException($"Service {name} was not found on computer '.'.");

    private void Log(string call)
    {
        var log = Environment.GetEnvironmentVariable("WINDOWS_COMMANDS_LOG") is { Length: > 0 } path ? path : "/tmp/windows-commands.log";
        lock (Services) File.AppendAllText(log, $"ServiceController {name} {call}\n");
    }
}
