/*
 * Reads a server-streaming gRPC call's responses as an async sequence, passing the call's Dispose
 * to Finally so the end of enumeration disposes the call.
 */
using System.Collections.Concurrent;
using Grpc.Core;

namespace Obrotec.Sdk.Extensions;

internal static class AsyncServerStreamingCallExtension
{
  internal static IAsyncEnumerable<T> ReadAllAsyncAndDispose<T>(
    this AsyncServerStreamingCall<T> asyncServerStreamingCall,
    CancellationToken ct)
  {
    return asyncServerStreamingCall.ResponseStream.ReadAllAsync(ct).Finally(
      asyncServerStreamingCall.Dispose);
  }
}
