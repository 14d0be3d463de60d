/*
 * Parallel test runs are turned off for the assembly because the tests share static Config,
 * environment variables and log capture. Wait polls a condition against a deadline, and IsJpeg
 * checks a buffer's start and end markers.
 */
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalroTia.Tests;

internal static class Wait
{
    /// <summary>Polls until the condition holds; fails after the timeout.</summary>
    public static async Task Until(Func<bool> condition, string what, int timeoutSeconds = 15)
    {
        var deadline = DateTime.UtcNow.AddSeconds(timeoutSeconds);
        while (!condition())
        {
            if (DateTime.UtcNow > deadline) Assert.Fail($"Timed out waiting for {what}.");
            await Task.Delay(50);
        }
    }

    public static bool IsJpeg(byte[] data) =>
        data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8 && data[^2] == 0xFF && data[^1] == 0xD9;
}
