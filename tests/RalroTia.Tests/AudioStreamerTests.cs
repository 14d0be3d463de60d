/*
 * Checks that AudioStreamer's output level sampler delivers batches of speaker levels from
 * StandInAudio until it is stopped. It is started with the rate and batch size a USB camera uses.
 * A second test checks that batches keep coming after the speaker goes away.
 */
using System.Collections.Concurrent;
using CoreAudio;
using Obrotec.Sdk.Models;
using RalroTia.AudioStreaming;

namespace RalroTia.Tests;

public class AudioStreamerTests
{
    /// <summary>
    /// The batch callback can run off the test thread, hence the ConcurrentQueue. It reports
    /// success so that sampling goes on.
    /// </summary>
    private static (AudioStreamer Streamer, ConcurrentQueue<double[]> Batches) StartAsUsbCameraDoes()
    {
        var batches = new ConcurrentQueue<double[]>();
        var streamer = new AudioStreamer("usb-cam", CancellationToken.None);
        streamer.StartOutputLevelSampler(Config.SpeakerVolumeSampleRate, Config.SpeakerVolumeSampleSize, samples =>
        {
            batches.Enqueue(samples);
            return Task.FromResult(Result.Success());
        });
        return (streamer, batches);
    }

    [Fact]
    public async Task Sampler_reports_batches_of_the_speaker_level_until_stopped()
    {
        // A constant signal makes every sample 0.25, so each batch must be SpeakerVolumeSampleSize
        // copies of it.
        StandInAudio.Speakers.Signal = _ => 0.25;
        var (streamer, batches) = StartAsUsbCameraDoes();
        using var _ = streamer;

        await Wait.Until(() => batches.Count >= 2, "two batches");
        Assert.True(streamer.IsOutputLevelSampling);
        Assert.All(batches, b => Assert.Equal(Enumerable.Repeat(0.25, Config.SpeakerVolumeSampleSize), b));

        streamer.StopOutputLevelSampler();
        Assert.False(streamer.IsOutputLevelSampling);
        // After stopping, no further batch may arrive within 500 ms.
        var count = batches.Count;
        await Task.Delay(500);
        Assert.Equal(count, batches.Count);
    }

    [Fact]
    public async Task Sampler_keeps_reporting_after_the_speaker_is_removed()
    {
        StandInAudio.Speakers.Signal = _ => 0.5;
        var (streamer, batches) = StartAsUsbCameraDoes();
        using var _ = streamer;
        await Wait.Until(() => batches.Count >= 1, "a batch");

        // Speakers is shared static state, so the finally block plugs it back in for the other
        // tests.
        StandInAudio.Speakers.Unplugged = true;
        try
        {
            // The meter fails as removed; the streamer creates the endpoint anew, which finds no active speaker.
            await Wait.Until(() => batches.Any(b => b.All(v => v == 0.0)), "a silent batch");
            Assert.True(streamer.IsOutputLevelSampling);
        }
        finally
        {
            StandInAudio.Speakers.Unplugged = false;
        }
    }
}
