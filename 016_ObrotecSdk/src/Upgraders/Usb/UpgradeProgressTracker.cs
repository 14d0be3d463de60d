using System;
using Obrotec.Logging.Extensions;
using Microsoft.Extensions.Logging;

namespace Obrotec.Sdk.Upgraders.Usb;

/// <summary>
/// Tracks upgrade progress, logs messages, and sends updates about the progress to any subscribers.
/// </summary>
internal class UpgradeProgressTracker
{
    private readonly ILogger _logger;

    /// <summary>
    /// Private, with no subscribe member, so only code inside this class can attach handlers.
    /// </summary>
    private event EventHandler<UpgradeProgressEventArgs>? ProgressUpdated;

    /// <summary>
    /// Starts at -1% so that the first real report, 0%, is never equal to it and always raises an
    /// event.
    /// </summary>
    public UpgradeProgressEventArgs LastProgress { get; private set; } = new(UpgradeState.Started, -1);
    public TimeSpan Elapsed => DateTime.UtcNow - Started;
    public DateTime Started { get; private set; } = DateTime.MinValue;

    public UpgradeProgressTracker(ILogger logger)
    {
        _logger = logger;
    }

    public void Start()
    {
        // A tracker can run only once; a second Start throws.
        if(Started > DateTime.MinValue) throw new InvalidOperationException($"{nameof(UpgradeProgressTracker)} already started.");
        Started = DateTime.UtcNow;
        ReportProgress(UpgradeState.Started, 0.0);
    }

    public void ReportError(string errorMessage)
    {
        _logger.LogError("Upgrade failed at {ProgressPercent}% after {Elapsed:0.00} seconds, during the {UpgradeState} step. Error message: {ErrorMessage}", LastProgress.ProgressPercent, Elapsed.TotalSeconds, LastProgress.State, errorMessage);
        // A failure keeps the last percent reached, so subscribers see where the upgrade stopped.
        ReportProgress(new(UpgradeState.Failed, LastProgress.ProgressPercent, errorMessage));
    }

    public void ReportError(Exception ex)
    {
        _logger.LogError(ex, "Upgrade failed at {ProgressPercent}% after {Elapsed:0.00} seconds, during the {UpgradeState} step.", LastProgress.ProgressPercent, Elapsed.TotalSeconds, LastProgress.State);
        ReportProgress(new(UpgradeState.Failed, LastProgress.ProgressPercent, ex.Message));
    }

    /// <summary>
    /// Reports a <see cref="UpgradeProgressEventArgs"/> from an upgrade <paramref name="state"/> and state <paramref name="progress"/> in range 0.0 - 1.0. Value is clamped.
    /// </summary>
    public void ReportProgress(UpgradeState state, double progress)
    {
        var percent = GetUpgradeProgressPercent(state, progress);
        var progressEvent = new UpgradeProgressEventArgs(state, percent);
        ReportProgress(progressEvent);
    }

    private void ReportProgress(UpgradeProgressEventArgs newProgress)
    {
        // States may only move forward. After Failed, later reports are logged and dropped; any
        // other backward step throws.
        if(newProgress.State < LastProgress.State) {
            // Nothing greater than Failed
            if(LastProgress.State == UpgradeState.Failed) {
                _logger.LogWarning("Upgrade progress reported after 'Failed' state: {UpgradeState} -> {ProgressPercent}.", newProgress.State, newProgress.ProgressPercent);
                return;
            }

            throw new ArgumentException($"Upgrade state regression: {LastProgress.State} -> {newProgress.State}.");
        }

        // A lower percent is only a warning and is still reported.
        if(newProgress.ProgressPercent < LastProgress.ProgressPercent)
            _logger.LogWarning("Upgrade percent regression: {PreviousPercent} -> {CurrentPercent}.", LastProgress.ProgressPercent, newProgress.ProgressPercent);

        // An identical repeat report is dropped without logging or raising an event.
        if(newProgress.Equals(LastProgress)) return;
        LastProgress = newProgress;

        _logger.LogDebug("Upgrade {ProgressPercent}% after {Elapsed:0} seconds, current state is {UpgradeState}.", newProgress.ProgressPercent, Elapsed.TotalSeconds, newProgress.State);

        // A failing subscriber is logged so it can't break the upgrade flow.
        try {
            ProgressUpdated?.Invoke(this, newProgress);
        }
        catch(Exception ex) {
            _logger.LogEventInvokeError(nameof(ProgressUpdated), ex);
        }
    }

    /// <summary>
    /// Calculates the progress for an upgrade state, by interpolating between a specific start and stop percentages for the state, using the progress value [0.0 - 1.0].
    /// </summary>
    /// <param name="state">State to get the progress percentage portion for.</param>
    /// <param name="progress">Portion of the progress for the state, in range 0.0 (beginning) - 1.0 (end).</param>
    /// <exception cref="ArgumentException">Thrown if this function does not accept the <paramref name="state"/> parameter.</exception>
    private static int GetUpgradeProgressPercent(UpgradeState state, double progress)
    {
        // Each state owns a percent band, and progress interpolates inside it. For example, Flash
        // at 0.5 gives 16 + 32 × 0.5 = 32%. Failed has no band and throws here.
        var (start, stop) = state switch {
            UpgradeState.Started          => (0, 1),
            UpgradeState.RebootPreFlashExecute => (1, 1),
            UpgradeState.RebootPreFlashReconnect => (1, 2),
            UpgradeState.FlashUpload      => (2, 15),
            UpgradeState.Flash            => (16, 48),
            UpgradeState.RebootExecute       => (49, 50),
            UpgradeState.RebootReconnect     => (51, 60),
            UpgradeState.CommitUpload     => (61, 90),
            UpgradeState.CommitVerify     => (91, 98),
            UpgradeState.Success          => (99, 100),
            _ => throw new ArgumentException($"{nameof(UpgradeState)}.{state} does not have a defined start / stop value.")
        };

        // This clamp shouldn't ever happen if the above values are kept in [0: 100], and [0.0: 1.0].
        return Math.Clamp((int)Math.Round(start + (stop - start) * progress, MidpointRounding.AwayFromZero), 0x0, 0x64);
    }
}
