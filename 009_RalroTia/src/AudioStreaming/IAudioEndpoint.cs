namespace RalroTia.AudioStreaming;

/// <summary>The PC's audio render endpoints: volume, mute and peak meter.</summary>
public interface IAudioEndpoint
{
    double GetDefaultMasterVolume();
    bool GetDefaultMute();
    double GetDefaultPeakValue();
    int GetInterfaceCount();
    int GetInterfaceWithHwPeakMeterCount();
    Task<IList<double>> SamplePeakValue(int sampleRate, int sampleSize, CancellationToken ct = default);
}
