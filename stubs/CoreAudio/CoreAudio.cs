// Stand-in for Windows Core Audio (MMDeviceEnumerator and the endpoint interfaces 009 declares in
// RalroTia.AudioStreaming.AudioPeakMeterTypes), so 009's AudioEndpoint samples the same way off Windows. It holds one
// render device, "Speakers", whose peak level follows Signal: by default the environment variable COREAUDIO_SIGNAL,
// either a constant level ("0.5") or "sine:<period seconds>:<amplitude>" (a level swinging between 0 and the
// amplitude), else silence. A run or test may set Signal, Muted, and Unplugged (the device is removed: its meter
// fails with ERROR_DEVICE_REMOVED, and it is no longer listed as active).
using System.Globalization;
using RalroTia.AudioStreaming.AudioPeakMeterTypes;

namespace CoreAudio;

public static class StandInAudio
{
    public static RenderDevice Speakers { get; } = new("{0.0.0.00000000}.{stand-in-speakers}");
}

/// <summary>Stand-in for the MMDeviceEnumerator coclass.</summary>
public sealed class MMDeviceEnumerator : IMMDeviceEnumerator
{
    internal const int S_OK = 0;
    internal const int E_NOTFOUND = unchecked((int)0x80070490);
    internal const int E_NOINTERFACE = unchecked((int)0x80004002);
    internal const int E_NOTIMPL = unchecked((int)0x80004001);
    internal const int E_INVALIDARG = unchecked((int)0x80070057);

    public int EnumAudioEndpoints(EDataFlow dataFlow, DEVICE_STATE dwStateMask, out IMMDeviceCollection ppDevices)
    {
        var devices = new[] { StandInAudio.Speakers }
            .Where(d => dataFlow != EDataFlow.Capture && (d.State & dwStateMask) != 0)
            .ToList<IMMDevice>();
        ppDevices = new DeviceCollection(devices);
        return S_OK;
    }

    public int GetDefaultAudioEndpoint(EDataFlow dataFlow, ERole role, out IMMDevice ppEndpoint)
    {
        var device = StandInAudio.Speakers;
        ppEndpoint = dataFlow != EDataFlow.Capture && device.State == DEVICE_STATE.ACTIVE ? device : null!;
        return ppEndpoint is null ? E_NOTFOUND : S_OK;
    }

    private sealed class DeviceCollection(List<IMMDevice> devices) : IMMDeviceCollection
    {
        public int GetCount(out uint pcDevices)
        {
            pcDevices = (uint)devices.Count;
            return S_OK;
        }

        public int Item(uint nDevice, out IMMDevice ppDevice)
        {
            ppDevice = nDevice < devices.Count ? devices[(int)nDevice] : null!;
            return ppDevice is null ? E_INVALIDARG : S_OK;
        }
    }
}

/// <summary>A render endpoint: IMMDevice, and the IAudioEndpointVolume and IAudioMeterInformation it activates.</summary>
public sealed class RenderDevice : IMMDevice, IAudioEndpointVolume, IAudioMeterInformation
{
    private const int ERROR_DEVICE_REMOVED = unchecked((int)0x80070651);
    private readonly DateTime _created = DateTime.UtcNow;

    internal RenderDevice(string id)
    {
        Id = id;
        Signal = SignalFrom(Environment.GetEnvironmentVariable("COREAUDIO_SIGNAL"));
    }

    public string Id { get; }

    /// <summary>Peak level (0..1) at a time since the device was created.</summary>
    public Func<TimeSpan, double> Signal { get; set; }

    public bool Muted { get; set; }
    public bool Unplugged { get; set; }
    public float MasterVolume { get; set; } = 1.0f;

    internal DEVICE_STATE State => Unplugged ? DEVICE_STATE.UNPLUGGED : DEVICE_STATE.ACTIVE;

    public static Func<TimeSpan, double> SignalFrom(string? text)
    {
        var parts = (text ?? "").Split(':');
        if (parts is ["sine", var period, var amplitude])
        {
            var seconds = double.Parse(period, CultureInfo.InvariantCulture);
            var peak = double.Parse(amplitude, CultureInfo.InvariantCulture);
            return t => peak * (1 - Math.Cos(2 * Math.PI * t.TotalSeconds / seconds)) / 2;
        }
        var level = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : 0.0;
        return _ => level;
    }

    // IMMDevice
    public int Activate(ref Guid iid, CLSCTX dwClsCtx, IntPtr pActivationParams, out object ppInterface)
    {
        ppInterface = iid == typeof(IAudioEndpointVolume).GUID || iid == typeof(IAudioMeterInformation).GUID ? this : null!;
        return ppInterface is null ? MMDeviceEnumerator.E_NOINTERFACE : MMDeviceEnumerator.S_OK;
    }

    // IAudioMeterInformation
    public int GetPeakValue(out float pfPeak)
    {
        pfPeak = Unplugged ? 0 : (float)Math.Clamp(Signal(DateTime.UtcNow - _created), 0, 1);
        return Unplugged ? ERROR_DEVICE_REMOVED : MMDeviceEnumerator.S_OK;
    }

    // IAudioEndpointVolume: the members 009 calls, the others (kept for the Windows vtable order) not implemented.
    public int GetMasterVolumeLevelScalar(out float pfLevel)
    {
        pfLevel = MasterVolume;
        return MMDeviceEnumerator.S_OK;
    }

    public bool GetMute() => Muted;

    public int QueryHardwareSupport(out uint pdwHardwareSupportMask)
    {
        pdwHardwareSupportMask = (uint)(EndpointHardwareSupport.Volume | EndpointHardwareSupport.Mute | EndpointHardwareSupport.PeakMeter);
        return MMDeviceEnumerator.S_OK;
    }

    public int RegisterControlChangeNotify(IntPtr pNotify) => MMDeviceEnumerator.E_NOTIMPL;
    public int UnregisterControlChangeNotify(IntPtr pNotify) => MMDeviceEnumerator.E_NOTIMPL;
    public int GetChannelCount(out uint pnChannelCount) { pnChannelCount = 0; return MMDeviceEnumerator.E_NOTIMPL; }
    public int SetMasterVolumeLevel(float fLevelDB, ref Guid pguidEventContext) => MMDeviceEnumerator.E_NOTIMPL;
    public int SetMasterVolumeLevelScalar(float fLevel, ref Guid pguidEventContext) => MMDeviceEnumerator.E_NOTIMPL;
    public int GetMasterVolumeLevel(out float pfLevelDB) { pfLevelDB = 0; return MMDeviceEnumerator.E_NOTIMPL; }
    public int SetChannelVolumeLevel(uint nChannel, float fLevelDB, ref Guid pguidEventContext) => MMDeviceEnumerator.E_NOTIMPL;
    public int SetChannelVolumeLevelScalar(uint nChannel, float fLevel, ref Guid pguidEventContext) => MMDeviceEnumerator.E_NOTIMPL;
    public int GetChannelVolumeLevel(uint nChannel, out float pfLevelDB) { pfLevelDB = 0; return MMDeviceEnumerator.E_NOTIMPL; }
    public int GetChannelVolumeLevelScalar(uint nChannel, out float pfLevel) { pfLevel = 0; return MMDeviceEnumerator.E_NOTIMPL; }
    public int SetMute(bool bMute, ref Guid pguidEventContext) => MMDeviceEnumerator.E_NOTIMPL;
    public int GetVolumeStepInfo(out uint pnStep, out uint pnStepCount) { pnStep = pnStepCount = 0; return MMDeviceEnumerator.E_NOTIMPL; }
    public int VolumeStepUp(ref Guid pguidEventContext) => MMDeviceEnumerator.E_NOTIMPL;
    public int VolumeStepDown(ref Guid pguidEventContext) => MMDeviceEnumerator.E_NOTIMPL;
}
