// Stand-in for what video applications (and the user) do to the Windows IP camera driver's devices, for runs where the
// service is a separate process: when the environment variable VIRTUAL_CAMERA_CONTROL_SOCKET names a path, the driver
// listens there (Unix socket) for text commands, one a line, each answered with one line ("ok ...", "error ..."):
//   list                                   -> "ok <n>", then one line per device:
//                                             <instance id>\t<name>\t<streaming WxH|stopped>\t<frames>\tpan tilt zoom auto
//   start <instance id> <width> <height>   stream start with a size      | stop <instance id>
//   pan <instance id> <value>              | tilt <instance id> <value>  | zoom <instance id> <0|1 auto> <value>
//   xu <instance id> <guid> <property> <get|set> [hex data]   -> "ok <status> <hex data>" (waits up to 5 s)
//   close <instance id>                    removes the device
using System.Globalization;
using System.Net.Sockets;
using System.Text;

namespace VirtualCameraDriver;

internal static class ControlSocket
{
    public static void StartIfConfigured()
    {
        var path = Environment.GetEnvironmentVariable("VIRTUAL_CAMERA_CONTROL_SOCKET");
        if (string.IsNullOrEmpty(path)) return;
        File.Delete(path);
        var listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
        listener.Bind(new UnixDomainSocketEndPoint(path));
        listener.Listen();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                var client = await listener.AcceptAsync();
                _ = Task.Run(() => Serve(client));
            }
        });
    }

    private static async Task Serve(Socket client)
    {
        using var stream = new NetworkStream(client, ownsSocket: true);
        using var reader = new StreamReader(stream, Encoding.UTF8);
        using var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
        try
        {
            while (await reader.ReadLineAsync() is { } line)
            {
                string answer;
                try
                {
                    answer = await Execute(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                }
                catch (Exception e)
                {
                    answer = $"error {e.Message}";
                }
                await writer.WriteLineAsync(answer);
            }
        }
        catch (IOException) { }
    }

    private static async Task<string> Execute(string[] words)
    {
        if (words is ["list"])
        {
            var devices = IpCameraDriver.Devices;
            return string.Join("\n", devices.Select(d =>
                $"{d.InstanceId}\t{d.Name}\t{(d.IsStreaming ? $"streaming {d.StreamWidth}x{d.StreamHeight}" : "stopped")}\t" +
                $"{d.FrameCount}\t{d.Pan} {d.Tilt} {d.Zoom} {(d.AutoZoom ? 1 : 0)}").Prepend($"ok {devices.Count}"));
        }
        if (words.Length < 2) return "error unknown command";
        var device = IpCameraDriver.Find(words[1]);
        if (device is null) return $"error no device {words[1]}";
        int Int(int i) => int.Parse(words[i], CultureInfo.InvariantCulture);
        switch (words[0])
        {
            case "start": device.StartStream((uint)Int(2), (uint)Int(3)); break;
            case "stop": device.StopStream(); break;
            case "pan": device.RequestPan(Int(2)); break;
            case "tilt": device.RequestTilt(Int(2)); break;
            case "zoom": device.RequestZoom(Int(2) != 0, Int(3)); break;
            case "close": device.Close(); break;
            case "xu":
                var answer = await device.RequestXuAsync(Guid.Parse(words[2]), (uint)Int(3), words[4] == "set" ? 2u : 1u,
                    words.Length > 5 ? Convert.FromHexString(words[5]) : [], TimeSpan.FromSeconds(5));
                return $"ok {answer.Status} {Convert.ToHexString(answer.Data)}";
            default: return "error unknown command";
        }
        return "ok";
    }
}
