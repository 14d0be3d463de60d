/*
 * Declares a disposable subscriber that yields framings as an async stream, cancellable by token.
 */
using Obrotec.Sdk.Models;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Obrotec.Sdk.FramingSubscribers
{
    public interface IFramingSubscriber : IDisposable
    {
        IAsyncEnumerable<Framings> GetFramings(CancellationToken ct = default);
    }
}
