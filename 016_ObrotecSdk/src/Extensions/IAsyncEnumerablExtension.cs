/*
 * Adds two operators to async streams. Catch swaps to a replacement sequence when a matching
 * exception escapes enumeration, and Finally runs an action when enumeration ends by completion,
 * error or disposal. Catch yields items from the source until a TException passes the filter. It
 * then disposes the failing enumerator and enumerates the continuation's sequence, or the source
 * again when there is none, and repeats this for each later matching failure.
 */
using System.Runtime.CompilerServices;

namespace Obrotec.Sdk.Extensions;

internal static class IAsyncEnumerablExtension
{
    public static IAsyncEnumerable<TSource> Catch<TSource, TException>(
        this IAsyncEnumerable<TSource> source,
        Func<TException, bool>? when = null,
        Func<TException, IAsyncEnumerable<TSource>>? then = null) where TException : System.Exception
    {
        ArgumentNullException.ThrowIfNull(source, nameof(source));
        // Passing default lets a token supplied later through WithCancellation or
        // GetAsyncEnumerator reach the EnumeratorCancellation parameter.
        return Catch(source, when, then, default);
    }

    internal static async IAsyncEnumerable<TSource> Catch<TSource, TException>(
        IAsyncEnumerable<TSource> source,
        Func<TException, bool> whenHandler = null,
        Func<TException, IAsyncEnumerable<TSource>> continuationHandler = null,
        [EnumeratorCancellation] CancellationToken cancellationToken = default) where TException : System.Exception
    {
        // Without a filter, every TException is caught.
        whenHandler ??= _ => true;
        IAsyncEnumerable<TSource> handlerEnumerable = null;

        await using (var enumerator = source.WithCancellation(cancellationToken).ConfigureAwait(false).GetAsyncEnumerator())
        {
            while (true)
            {
                bool hasMoved;
                try
                {
                    hasMoved = await enumerator.MoveNextAsync();
                }
                catch (TException ex) when (whenHandler(ex))
                {
                    // Items already yielded stay delivered; a null continuation or a null result
                    // restarts source from its beginning.
                    handlerEnumerable = continuationHandler?.Invoke(ex) ?? source;
                    // Leaving the loop disposes this enumerator before any replacement is started.
                    break;
                }

                if (!hasMoved)
                {
                    yield break;
                }

                yield return enumerator.Current;
            }
        }

        while (handlerEnumerable != null)
        {
            var handlerEnumerator = handlerEnumerable.GetAsyncEnumerator(cancellationToken);
            // Cleared first so the loop ends after this sequence unless a filtered exception sets
            // another; exceptions that don't match propagate to the consumer.
            handlerEnumerable = null;
            await using (handlerEnumerator.ConfigureAwait(false))
            {
                while (true)
                {
                    bool hasMovedAlternative;
                    try
                    {
                        hasMovedAlternative = await handlerEnumerator.MoveNextAsync().ConfigureAwait(false);
                    }
                    catch (TException ex) when (whenHandler(ex))
                    {
                        handlerEnumerable = continuationHandler?.Invoke(ex) ?? source;
                        break;
                    }

                    if (!hasMovedAlternative)
                    {
                        break;
                    }

                    yield return handlerEnumerator.Current;
                }
            }
        }
    }

    /// <summary>
    /// Runs the action once the stream ends, fails or the consumer stops enumerating.
    /// </summary>
    public static async IAsyncEnumerable<TSource> Finally<TSource>(this IAsyncEnumerable<TSource> source, Action finallyAction,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        try
        {
            await foreach (var item in source.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                yield return item;
            }
        }
        finally
        {
            finallyAction();
        }
    }
}
