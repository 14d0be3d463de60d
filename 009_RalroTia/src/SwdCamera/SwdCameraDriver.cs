/*
 * Installs the IP camera driver from its INF file and creates software camera devices through the
 * VirtualCameraDriver API. Each created device is wrapped in a handle that sends controls, waits
 * for events and pushes frames. The nested structs and enums define the driver's binary layouts,
 * so their field order, packing and sizes must stay as they are. Controls are serialized from
 * these structs into byte arrays. Any non-success status from a control call becomes a
 * SoftCameraException.
 */
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Extensions.Logging;
using Obrotec.Logging;
using Obrotec.Resources;
using RalroTia.Exceptions;
using RalroTia.SwdCamera.Models;
using VirtualCameraDriver;

namespace RalroTia.SwdCamera;

/// <summary>
/// Wraps the IP camera driver's device API: installs the driver and creates software camera devices. The driver (a
/// Windows kernel component) is reached through stubs/VirtualCameraDriver; the structures below are its binary
/// layouts.
/// </summary>
public sealed class SwdCameraDriver : ISwdCameraDriver
{
    /// <summary>
    /// Passed to every WaitForEvent call, so each wait returns within one second even when the
    /// driver has no event.
    /// </summary>
    private const int EventWaitTimeoutMilliseconds = 1000;

    private readonly ILogger _logger = LogFactory.CreateLogger<SwdCameraDriver>();

    public void Install(CancellationToken ct)
    {
        // A cancelled token stops the call here, before the driver install starts.
        ct.ThrowIfCancellationRequested();
        var infFile = ProgramFilePaths.GetIpCameraDriverInfFile();
        IpCameraDriver.Install(infFile);
        _logger.LogInformation("IP camera driver installed from '{InfFile}'.", infFile);
    }

    public ISwdCameraDevice CreateSwdCamera(string enumerator, string instanceId, string hardwareId, string name,
        bool autoZoom, SwdPan pan, SwdTilt tilt, SwdZoom zoom, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        // The name is cut to 64 characters before creation. The same cleaned name goes to both the
        // driver and the device wrapper.
        name = SanitizeString(name, 64);
        var device = IpCameraDriver.CreateDevice(enumerator, instanceId, hardwareId, name);
        _logger.LogDebug("Software device '{InstanceId}' created: {DevicePath}.", instanceId, device.Path);
        // The handle wrapper owns the driver device, and its Dispose closes it.
        return new SwdCameraDevice(new NativeDeviceHandleData(device), device.Path, name, autoZoom, pan, tilt, zoom);
    }

    /// <summary>Drops control characters and trims, then cuts to maxLength characters.</summary>
    internal static string SanitizeString(string value, int maxLength)
    {
        // Example: "  Cam\tA  " loses the tab to give "  CamA  ", which trims to "CamA". A null
        // value becomes an empty string.
        var text = new string((value ?? "").Where(c => !char.IsControl(c)).ToArray()).Trim();
        // Example: with maxLength 64, a 70-character text keeps its first 64 characters. Trailing
        // spaces left by the cut are then trimmed, so the result can be shorter than 64.
        return text.Length > maxLength ? text[..maxLength].TrimEnd() : text;
    }

    /// <summary>Open handle of one software device.</summary>
    internal sealed class NativeDeviceHandleData(VirtualCameraDevice device) : IDisposable
    {
        /// <summary>
        /// The raw uint status is cast to DriverStatus. Values outside the enum keep their number.
        /// </summary>
        public DriverStatus WaitForEvent(nint eventBuffer) =>
            (DriverStatus)device.WaitForEvent(eventBuffer, IpCameraDriver.EventBufferSize, EventWaitTimeoutMilliseconds);

        public void SetProperty(IpDrvProperty property) => Control(IpCameraDriver.ControlSetProperty, property);

        public void SetState(IpDrvCameraState state) => Control(IpCameraDriver.ControlSetState, state);

        /// <summary>
        /// Sent as UTF-16 text with a terminating NUL character, not through the struct path used
        /// by Control.
        /// </summary>
        public void SetDeviceName(string name) =>
            Check(device.Control(IpCameraDriver.ControlSetDeviceName, Encoding.Unicode.GetBytes(name + "\0")), "SetDeviceName");

        public void SendXuReply(IpDrvXuReply reply) => Control(IpCameraDriver.ControlXuReply, reply);

        public DriverStatus PushFrame(nint frame) => (DriverStatus)device.PushFrame(frame);

        /// <summary>
        /// Copies the struct into unmanaged memory in its marshaled layout, then into a managed
        /// byte array, because device.Control takes bytes.
        /// </summary>
        private void Control<T>(uint controlCode, T value) where T : struct
        {
            var size = Marshal.SizeOf<T>();
            var ptr = Marshal.AllocHGlobal(size);
            try
            {
                // false because the memory was just allocated and holds no earlier structure to
                // free.
                Marshal.StructureToPtr(value, ptr, false);
                var input = new byte[size];
                Marshal.Copy(ptr, input, 0, size);
                Check(device.Control(controlCode, input), typeof(T).Name);
            }
            finally
            {
                // Runs in finally, so unmanaged memory is released even when Check throws.
                Marshal.DestroyStructure<T>(ptr);
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// Any non-success status throws a SoftCameraException carrying the status, the control
        /// name and the last P/Invoke error.
        /// </summary>
        private static void Check(uint status, string control)
        {
            if ((DriverStatus)status != DriverStatus.Success)
                throw new SoftCameraException($"IPDRV control {control} failed.", (DriverStatus)status, Marshal.GetLastPInvokeError());
        }

        public void Dispose() => device.Close();
    }

    /// <summary>
    /// The numeric values are the codes used in the driver's event layouts, so they must not be
    /// renumbered.
    /// </summary>
    internal enum IpDrvEventType : uint { StateChange = 0, Pan = 1, Tilt = 2, Zoom = 3, PowerFrequency = 4, XU = 5, Msg = 6 }

    /// <summary>
    /// Holds only the leading Type field that every event layout below also starts with.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct IpDrvEvent { public IpDrvEventType Type; }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct IpDrvStateEvent { public IpDrvEventType Type; public StreamState State; public uint Width; public uint Height; }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct IpDrvPanEvent { public IpDrvEventType Type; public int Pan; }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct IpDrvTiltEvent { public IpDrvEventType Type; public int Tilt; }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct IpDrvZoomEvent { public IpDrvEventType Type; public uint AutoZoom; public int Zoom; }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct IpDrvFreqEvent { public IpDrvEventType Type; public uint Frequency; }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct IpDrvXuEvent
    {
        public IpDrvEventType Type;
        public Guid XuGuid;
        public uint Property;
        public XuOperation Operation;
        /// <summary>
        /// Keeps XuId and every later field at their binary offsets. Removing this field shifts all
        /// of them.
        /// </summary>
        private uint _padding;
        public ulong XuId;
        public uint Len;
        /// <summary>
        /// Marshaled inline as exactly DriverXu.XuBufferSize bytes; an array of any other length
        /// does not fit this layout.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = DriverXu.XuBufferSize)]
        public byte[] XuBuffer;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    internal struct IpDrvMsgEvent
    {
        public IpDrvEventType Type;
        /// <summary>
        /// Marshaled inline as a fixed 512-byte ANSI character field.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string Message;
    }

    internal enum IpDrvPropertyType : uint { PanCfg = 0, TiltCfg = 1, ZoomCfg = 2 }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct IpDrvProperty { public IpDrvPropertyType Type; public int Pan; public int Tilt; public int Zoom; public uint AutoZoom; }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct IpDrvCameraState
    {
        /// <summary>
        /// UnmanagedType.Bool marshals the flag as a 4-byte integer, not as one byte.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)] public bool AutoZoom;
        public int Pan;
        public int Tilt;
        public int Zoom;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct IpDrvFrame { public uint Sequence; public uint Width; public uint Height; public uint Size; }
}
