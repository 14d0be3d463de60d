using Obrotec.Sdk.Models;

namespace RalroTia.AudioStreaming;

/// <summary>Samples the PC speaker level and hands batches of peak values to a callback.</summary>
public interface IAudioStreamer : IDisposable
{
    bool IsOutputLevelSampling { get; }

    /// <summary>Starts sampling sampleRate values per second, sampleSize per batch; does nothing while running.</summary>
    void StartOutputLevelSampler(int sampleRate, int sampleSize, Func<double[], Task<Result>> outputLevelCallback);

    void StopOutputLevelSampler();
}
