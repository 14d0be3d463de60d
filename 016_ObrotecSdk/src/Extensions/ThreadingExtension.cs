namespace Obrotec.Sdk.Extensions;

/// <summary>
/// Extends functionality of <see cref="Task"/>
/// </summary>
internal static class ThreadingExtension
{
    /// <summary>
    /// An extension method to attach a timeout value to a Task.
    /// </summary>
    /// <param name="task">The task awaited for before the time-out is reached.</param>
    /// <param name="timeout">The time-out used for the task.</param>
    internal static async Task TimeoutAfter(this Task task, TimeSpan timeout)
    {
        using (var timeoutCts = new CancellationTokenSource())
        {
            try
            {
                // The original task is never cancelled or observed on timeout; it keeps running
                // and any later fault is unobserved here.
                var completedTask = await Task.WhenAny(task, Task.Delay(timeout, timeoutCts.Token)).ConfigureAwait(false);
                if (completedTask != task)
                {
                    // A faulted or cancelled task that finishes in time rethrows below,
                    // where its outcome is awaited.
                    throw new TimeoutException();
                }

                await task.ConfigureAwait(false);
            }
            finally
            {
                // Cancels the pending delay so its timer is released whether the task won or the
                // timeout fired.
                await timeoutCts.CancelAsync().ConfigureAwait(false);
                timeoutCts.Dispose();
            }
        }
    }
}
