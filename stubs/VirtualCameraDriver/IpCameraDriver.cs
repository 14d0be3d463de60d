// Stand-in for the Windows IP camera driver (a kernel component with its user-mode device API) that 009's
// SwdCameraDriver drives. It holds the software devices created on it; each device has the driver side (what the
// service calls: wait for an event, controls, push a frame) and the application side (what a video application
// would cause: stream start/stop with a size, pan, tilt, zoom, power frequency, XU requests, messages), which runs and
// tests call, in process or over the control socket of ControlSocket.cs. The last frame pushed to a device is kept
// and, when IpCameraDriver.FramesFolder (environment variable VIRTUAL_CAMERA_FRAMES_FOLDER) is set, written to
// <folder>/<device instance id>.jpg.
//
// Binary layouts (little-endian, natural 4-byte packing), as the driver's header would give them:
//  Event (buffer of EventBufferSize = 1068 bytes): @0 uint Type (EventType), then by type
//    StateChange: @4 uint State (0 stopped, 1 paused, 2 started), @8 uint Width, @12 uint Height
//    Pan: @4 int Pan | Tilt: @4 int Tilt | Zoom: @4 uint AutoZoom (0/1), @8 int Zoom | PowerFrequency: @4 uint Hz
//    XU: @4 GUID (16 bytes), @20 uint Property, @24 uint Operation (1 get, 2 set), @28 padding, @32 ulong Id,
//        @40 uint Length, @44 byte[1024] Data
//    Msg: @4 char[512] ANSI text, zero-terminated
//  Control inputs: SetProperty: @0 uint Type (0 pan, 1 tilt, 2 zoom), @4 int Pan, @8 int Tilt, @12 int Zoom,
//    @16 uint AutoZoom (20 bytes) | SetState: @0 int AutoZoom (BOOL), @4 int Pan, @8 int Tilt, @12 int Zoom (16 bytes)
//    | SetDeviceName: UTF-16 text, zero-terminated | XuReply: @0 ulong Id, @8 uint Status, @12 uint Length,
//    @16 byte[1024] Data (1040 bytes)
//  Frame: @0 uint Sequence, @4 uint Width, @8 uint Height, @12 uint Size, @16 Size bytes of JPEG
//  Status codes (Win32): 0 success, 31 failure, 87 invalid parameter, 120 not implemented, 258 timeout, 995 aborted.
using System.Collections.Concurrent;

namespace VirtualCameraDriver;

public static class IpCameraDriver
{
    public const int EventBufferSize = 1068;
    public const int XuBufferSize = 1024;

    public const uint StatusSuccess = 0, StatusFailure = 31, StatusInvalidParameter = 87, StatusNotImplemented = 120,
        StatusTimeout = 258, StatusAborted = 995;

    public const uint ControlSetProperty = 1, ControlSetState = 2, ControlSetDeviceName = 3, ControlXuReply = 4;

    private static readonly ConcurrentDictionary<string, VirtualCameraDevice> _devices = new();

    static IpCameraDriver() => ControlSocket.StartIfConfigured();

    /// <summary>INF file the driver was installed from; null until installed.</summary>
    public static string? InstalledFrom { get; private set; }

    public static string? FramesFolder { get; set; } = Environment.GetEnvironmentVariable("VIRTUAL_CAMERA_FRAMES_FOLDER");

    public static IReadOnlyCollection<VirtualCameraDevice> Devices => _devices.Values.ToList();

    public static void Install(string infPath)
    {
        InstalledFrom = infPath ?? throw new ArgumentNullException(nameof(infPath));
    }

    /// <summary>Creates (or, for an instance id that exists, returns) the software device and opens it.</summary>
    public static VirtualCameraDevice CreateDevice(string enumerator, string instanceId, string hardwareId, string name)
    {
        if (InstalledFrom is null)
            throw new InvalidOperationException("IP camera driver is not installed.");
        return _devices.GetOrAdd(instanceId, id => new VirtualCameraDevice(
            $@"\\?\SWD#{enumerator}#{id}#{{65e8773d-8f56-11d0-a3b9-00a0c9223196}}", enumerator, id, hardwareId, name));
    }

    /// <summary>The device with this instance id or path, if present.</summary>
    public static VirtualCameraDevice? Find(string instanceIdOrPath) =>
        _devices.TryGetValue(instanceIdOrPath, out var device) ? device : _devices.Values.FirstOrDefault(d => d.Path == instanceIdOrPath);

    internal static void Remove(VirtualCameraDevice device) => _devices.TryRemove(device.InstanceId, out _);
}
