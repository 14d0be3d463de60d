/*
 * Reads playback volume, mute state and audio peak levels from render endpoints through Core Audio
 * COM interfaces. The constructor only sets up three lazy values: the default multimedia render
 * endpoint, the active render endpoints, and per-endpoint interface records built from that
 * endpoint list. No device is enumerated until a public method first needs one of them. The
 * default-endpoint methods activate fresh volume or meter interfaces on each call, while sampling
 * reuses the cached records and takes the loudest unmuted peak across them. Most COM failures are
 * logged as warnings and turned into null, empty, zero or false results.
 */
using System.Runtime.InteropServices;

using RalroTia.AudioStreaming.AudioPeakMeterTypes;
using RalroTia.Exceptions;
using Obrotec.Logging;

using Microsoft.Extensions.Logging;

namespace RalroTia.AudioStreaming;

public class AudioEndpoint : IAudioEndpoint
{
    /// <summary>
    /// Kept static and non-readonly because Activate takes the interface IDs by ref.
    /// </summary>
    private static Guid _iid_IAudioMeterInformation = typeof(IAudioMeterInformation).GUID;
    private static Guid _iid_IAudioEndpointVolume = typeof(IAudioEndpointVolume).GUID;

    private readonly ILogger<AudioEndpoint> _logger;
    private readonly Lazy<IMMDevice?> _defaultAudioEndpoint;
    private readonly Lazy<List<IMMDevice>> _activeAudioEndpoints;
    /// <summary>
    /// Built from _activeAudioEndpoints, so reading this value also enumerates the active
    /// endpoints. The list is built once and then reused by every later sample.
    /// </summary>
    private readonly Lazy<List<AudioEndpointInterface>> _audioEndpointInterfaces;

    public AudioEndpoint()
    {
        _logger = LogFactory.CreateLogger<AudioEndpoint>();
        _defaultAudioEndpoint = new Lazy<IMMDevice?>(() =>
        {
            return GetDefaultAudioEndpoint(_logger);
        });
        _activeAudioEndpoints = new Lazy<List<IMMDevice>>(() =>
        {
            return GetAudioEndpoints(_logger, DEVICE_STATE.ACTIVE);
        });
        _audioEndpointInterfaces = new Lazy<List<AudioEndpointInterface>>(() =>
        {
            return GetAudioEndpointInterfaces(_logger, _activeAudioEndpoints.Value);
        });
    }

    /// <summary>
    /// Returns the scalar master volume of the default endpoint, or 0.0 when there is no default
    /// endpoint or activation fails.
    /// </summary>
    public double GetDefaultMasterVolume()
    {
        return GetMasterVolume(
            GetAudioEndpointVolumeInterface(
                _logger,
                _defaultAudioEndpoint.Value));
    }

    /// <summary>
    /// False when the default endpoint or its volume interface is unavailable, so a missing device
    /// reads as unmuted.
    /// </summary>
    public bool GetDefaultMute()
    {
        return GetMute(
            GetAudioEndpointVolumeInterface(
                _logger,
                _defaultAudioEndpoint.Value));
    }

    public double GetDefaultPeakValue()
    {
        return GetPeakValue(
            _logger,
            GetAudioMeterInformationInterface(
                _logger,
                _defaultAudioEndpoint.Value));
    }

    public int GetInterfaceCount()
    {
        return _audioEndpointInterfaces.Value.Count;
    }

    /// <summary>
    /// Counts only records whose flags, queried when the record was built, include the peak-meter
    /// bit.
    /// </summary>
    public int GetInterfaceWithHwPeakMeterCount()
    {
        return _audioEndpointInterfaces.Value.Count(e => e.HardwareSupportFlags.HasFlag(EndpointHardwareSupport.PeakMeter));
    }

    /// <summary>
    /// Takes up to sampleSize joint peak readings at sampleRate per second. For example, sampleRate
    /// 20 gives a 50 ms slot, and if a reading takes 8 ms the loop waits about 42 ms. A sampleSize
    /// of zero or less returns an empty list.
    /// </summary>
    public async Task<IList<double>> SamplePeakValue(int sampleRate, int sampleSize, CancellationToken ct = default)
    {
        if (sampleRate is < 1 or > 100)
        {
            throw new ArgumentOutOfRangeException(nameof(sampleRate), "Must be in range 1 to 100");
        }

        List<double> samples = [];
        int sampleCount = 0;
        // If cancellation is seen here, the loop ends and the samples so far are returned.
        // Cancellation during Task.Delay throws instead.
        while (sampleCount < sampleSize && !ct.IsCancellationRequested)
        {
            // The deadline is taken before the reading, so the reading's own cost is subtracted
            // from the slot.
            long sampleFinishTime = DateTime.UtcNow.Ticks + (TimeSpan.TicksPerSecond / sampleRate);
            samples.Add(GetJointPeakValue());
            int remainingTimeMilli = (int)Math.Round((sampleFinishTime - DateTime.UtcNow.Ticks) / (float)TimeSpan.TicksPerMillisecond);
            // A reading that overruns its slot skips the wait rather than passing a negative
            // delay.
            if (remainingTimeMilli > 0)
            {
                await Task.Delay(remainingTimeMilli, ct);
            }
            ++sampleCount;
        }

        return samples;
    }

    /// <summary>
    /// Core Audio's device enumerator on Windows; elsewhere the stand-in one of stubs/CoreAudio, found by name.
    /// </summary>
    private static IMMDeviceEnumerator CreateDeviceEnumerator() => OperatingSystem.IsWindows()
        ? (IMMDeviceEnumerator)new MMDeviceEnumerator()
        : (IMMDeviceEnumerator)Activator.CreateInstance(Type.GetType(StandInDeviceEnumeratorType, throwOnError: true)!)!;

    private const string StandInDeviceEnumeratorType = "CoreAudio.MMDeviceEnumerator, CoreAudio";

    /// <summary>
    /// Asks a new enumerator for the default render endpoint in the Multimedia role. A failed
    /// HRESULT is logged and yields null, which makes the default volume, mute and peak methods
    /// return 0.0 or false.
    /// </summary>
    private static IMMDevice? GetDefaultAudioEndpoint(
        ILogger<AudioEndpoint> logger)
    {
        IMMDeviceEnumerator deviceEnumerator = CreateDeviceEnumerator();

        // Only default role supported
        Exception? ex = Marshal.GetExceptionForHR(deviceEnumerator.GetDefaultAudioEndpoint(EDataFlow.Render, ERole.Multimedia, out IMMDevice audioEndpoint));

        if (ex != null)
        {
            logger.LogWarning(
                "MMDeviceEnumerator.GetDefaultAudioEndpoint(ERole.Multimedia) failed: {ErrorMessage}",
                ex.Message);

            return null;
        }
        else
        {
            return audioEndpoint;
        }
    }

    /// <summary>
    /// Each failing stage returns what has been gathered so far. A failed enumeration or count
    /// gives an empty list, while a failed item fetch skips only that index.
    /// </summary>
    private static List<IMMDevice> GetAudioEndpoints(
        ILogger<AudioEndpoint> logger,
        DEVICE_STATE deviceState)
    {
        Exception? ex;
        List<IMMDevice> result = [];

        IMMDeviceEnumerator deviceEnumerator = CreateDeviceEnumerator();

        ex = Marshal.GetExceptionForHR(
            deviceEnumerator.EnumAudioEndpoints(EDataFlow.Render, deviceState, out IMMDeviceCollection audioEndpoints));
        if (ex != null)
        {
            logger.LogWarning(
                "MMDeviceEnumerator.EnumAudioEndpoints() failed: {ErrorMessage}",
                ex.Message);

            return result;
        }

        ex = Marshal.GetExceptionForHR(audioEndpoints.GetCount(out uint audioEndpointCount));

        if (ex != null)
        {
            logger.LogWarning(
                "MMDeviceCollection.GetCount() failed: {ErrorMessage}",
                ex.Message);

            return result;
        }

        for (uint i = 0; i < audioEndpointCount; ++i)
        {
            ex = Marshal.GetExceptionForHR(audioEndpoints.Item(i, out IMMDevice audioEndpoint));
            if (ex != null)
            {
                logger.LogWarning(
                    "MMDeviceCollection.Item({ItemNumber}) failed: {ErrorMessage}",
                    i,
                    ex.Message);
                continue;
            }

            if (audioEndpoint is not null)
            {
                result.Add(audioEndpoint);
            }
        }

        return result;
    }

    private static List<AudioEndpointInterface> GetAudioEndpointInterfaces(
        ILogger<AudioEndpoint> logger,
        IList<IMMDevice> audioEndpoints)
    {
        // Endpoints for which no record could be built are dropped, so this list can be shorter
        // than the active endpoint list.
        return audioEndpoints.Select(e => GetAudioEndpointInterface(logger, e)).Where(e => e is not null).Select(e => e!).ToList();

    }

    private static AudioEndpointInterface? GetAudioEndpointInterface(
        ILogger<AudioEndpoint> logger,
        IMMDevice audioEndpoint)
    {
        IAudioEndpointVolume? endpointVolume =
            GetAudioEndpointVolumeInterface(
                logger,
                audioEndpoint);
        if (endpointVolume == null)
        {
            return null;
        }

        endpointVolume.QueryHardwareSupport(
            out uint endpointHwSupport);

        // The raw bit mask is cast to the flags enum so HasFlag can test single bits later.
        EndpointHardwareSupport hwSupportFlags = (EndpointHardwareSupport)endpointHwSupport;

        // A missing meter interface does not drop the record. MeterInformation stays null, and
        // sampling skips that endpoint.
        IAudioMeterInformation? meterInformation =
            GetAudioMeterInformationInterface(
                logger,
                audioEndpoint);

        return new AudioEndpointInterface(
            hwSupportFlags,
            endpointVolume,
            meterInformation);
    }

    /// <summary>
    /// Activates IAudioEndpointVolume on the endpoint. A null endpoint or a failed HRESULT gives
    /// null, and the failure is logged.
    /// </summary>
    private static IAudioEndpointVolume? GetAudioEndpointVolumeInterface(
        ILogger<AudioEndpoint> logger,
        IMMDevice? audioEndpoint)
    {
        if (audioEndpoint == null)
        {
            return null;
        }

        Exception? ex = Marshal.GetExceptionForHR(
            audioEndpoint.Activate(
                ref _iid_IAudioEndpointVolume,
                CLSCTX.ALL,
                IntPtr.Zero,
                out object ptr));

        if (ex != null)
        {
            logger.LogWarning(
                "MMDevice.Activate(IID_IAudioEndpointVolume) failed: {ErrorMessage}",
                ex.Message);

            return null;
        }
        else
        {
            return (IAudioEndpointVolume)ptr;
        }
    }

    /// <summary>
    /// Same activation pattern as the volume interface, but for the peak meter.
    /// </summary>
    private static IAudioMeterInformation? GetAudioMeterInformationInterface(
        ILogger<AudioEndpoint> logger,
        IMMDevice? audioEndpoint)
    {
        if (audioEndpoint == null)
        {
            return null;
        }

        Exception? ex = Marshal.GetExceptionForHR(
            audioEndpoint.Activate(
                ref _iid_IAudioMeterInformation,
                CLSCTX.ALL,
                IntPtr.Zero,
                out object ptr));

        if (ex != null)
        {
            logger.LogWarning(
                "MMDevice.Activate(IID_IAudioMeterInformation) failed: {ErrorMessage}",
                ex.Message);

            return null;
        }
        else
        {
            return (IAudioMeterInformation)ptr;
        }
    }

    private static double GetMasterVolume(
        IAudioEndpointVolume? endpointVolume)
    {
        if (endpointVolume == null)
        {
            return 0.0;
        }

        // Reads the scalar level rather than the decibel level.
        endpointVolume.GetMasterVolumeLevelScalar(
            out float result);

        return result;
    }

    private static bool GetMute(
        IAudioEndpointVolume? endpointVolume)
    {
        return (endpointVolume != null) && endpointVolume.GetMute();
    }

    /// <summary>
    /// Reads peaks in parallel from every cached endpoint that has a meter and is not muted at this
    /// moment, and keeps the largest. When no endpoint qualifies, DefaultIfEmpty supplies 0.0.
    /// </summary>
    private double GetJointPeakValue()
    {
        return _audioEndpointInterfaces.Value
            .Where(i => i.MeterInformation != null && !GetMute(i.EndpointVolume))
            .AsParallel()
            .Select(i => GetPeakValue(_logger, i.MeterInformation!))
            .DefaultIfEmpty()
            .Max();
    }

    /// <summary>
    /// A null meter gives 0.0. The two listed HRESULTs are thrown as AudioEndpointException. Any
    /// other failure is logged with its hex code and counted as silence.
    /// </summary>
    private static double GetPeakValue(
        ILogger<AudioEndpoint> logger,
        IAudioMeterInformation? meterInformation)
    {
        if (meterInformation == null)
        {
            return 0.0;
        }

        int hr = meterInformation.GetPeakValue(
            out float result);

        Exception? ex = Marshal.GetExceptionForHR(hr);

        if (ex != null)
        {
            uint uHr = (uint)hr;

            if (uHr == 0x8007001F || uHr == 0x80070651)
            {
                throw new AudioEndpointException("IAudioMeterInformation.GetPeakValue", hr, ex);
            }

            logger.LogWarning(
                "IAudioMeterInformation.GetPeakValue() failed with code {ErrorCode}. {ErrorMessage}",
                $"0x{hr:X}",
                ex.Message);

            return 0.0;
        }
        else
        {
            return result;
        }
    }
}

/// <summary>
/// Keeps the interfaces activated for one endpoint, together with its hardware support flags, for
/// reuse across samples.
/// </summary>
internal record AudioEndpointInterface(
    EndpointHardwareSupport HardwareSupportFlags,
    IAudioEndpointVolume EndpointVolume,
    IAudioMeterInformation? MeterInformation);
