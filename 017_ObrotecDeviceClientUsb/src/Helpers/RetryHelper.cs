using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Obrotec.Device.Client.Usb.Helpers
{
    /// <summary>
    /// Generic retry utility for Obrotec device communication operations.
    /// Provides standard retry patterns used across the USB client implementation.
    /// </summary>
    internal static class RetryHelper
    {
        /// <summary>
        /// Calculates the next logarithmic delay to use for waiting before retrying.
        /// </summary>
        /// <param name="currentAttempt">The current attempt (1..attempts).</param>
        /// <param name="attempts">The total number of attempts that will occur before giving up.</param>
        /// <param name="min">The shortest delay allowed in milliseconds.</param>
        /// <param name="max">The longest delay allowed in milliseconds.</param>
        /// <remarks>Adopted from https://spin.atomicobject.com/exponential-backoff/#logarithmic-backoff. </remarks>
        internal static int LogarithmicDelay(int currentAttempt, int attempts, int min, int max)
        {
            // With one attempt or fewer there is no spread to compute, so the maximum is used.
            if (attempts <= 1)
                return max; // no retries, spend the whole retry time on trying now

            // Spreads attempts evenly in log space: attempt 1 gets min, the last gets max.
            var percent = (double)(currentAttempt - 1) / (double)(attempts - 1);
            // e.g. min 100, max 1600, 5 attempts: delays 100, 200, 400, 800, 1600.
            return (int)Math.Round(Math.Exp(Math.Log(min) + (percent * (Math.Log(max) - Math.Log(min)))));
        }

        /// <summary>
        /// Executes an async operation using a logarithmic delay retry strategy.
        /// </summary>
        /// <typeparam name="T">The return type of the operation.</typeparam>
        /// <param name="operation">The async operation to execute.</param>
        /// <param name="retryWhen">Determines if the operation should retry when an exception is thrown.</param>
        /// <param name="attempts">The total number of attempts that will occur before giving up.</param>
        /// <param name="minDelay">The shortest delay allowed in milliseconds.</param>
        /// <param name="maxDelay">The longest delay allowed in milliseconds.</param>
        /// <param name="ct">The cancellation token to observe.</param>
        /// <returns>The operation result.</returns>
        internal static async Task<T> LogarithmicRetry<T>(
            Func<CancellationToken, Task<T>> operation,
            Func<Exception, bool> retryWhen,
            int attempts,
            int minDelay,
            int maxDelay,
            CancellationToken ct,
            ILogger logger = null,
            [CallerMemberName] string operationName = "")
        {
            var attempt = 1;
            while (true)
            {
                try
                {
                    return await operation(ct).ConfigureAwait(false);
                }
                catch (Exception e) when (retryWhen(e) && attempt < attempts)
                {
                    var retryDelay = LogarithmicDelay(attempt, attempts, minDelay, maxDelay);
                    logger?.LogDebug(
                        "{OperationName} failed with {ErrorType}: {ErrorMessage} Attempt {Attempt} of {MaxAttempts}, retrying in {RetryDelay} ms.",
                        operationName, e.GetType().Name, e.Message, attempt, attempts, retryDelay);
                    // Cancellation during the wait ends the retry with an
                    // OperationCanceledException.
                    await Task.Delay(retryDelay, ct).ConfigureAwait(false);
                }
                finally
                {
                    // Runs on success too, but the return has already happened by then.
                    attempt++;
                }
            }
        }
    }
}
