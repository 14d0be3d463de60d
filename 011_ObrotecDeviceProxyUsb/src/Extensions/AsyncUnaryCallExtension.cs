/*
 * Reads the session values a server sent back in the response headers of a unary gRPC call and
 * turns them into an SdkSession or its info string. It awaits only the headers, not the response
 * message.
 */
using Obrotec.Device.Model;
using Obrotec.Device.Model.Extensions;
using Grpc.Core;
using Microsoft.Extensions.Logging;

namespace Obrotec.Device.Proxy.Usb.Extensions;

internal static class AsyncUnaryCallExtension
{
    public static async Task<SdkSession> GetSdkSession<TResponse>(this AsyncUnaryCall<TResponse> response, ILogger? logger)
    {
        var headers = await response.ResponseHeadersAsync.ConfigureAwait(false);
        return headers.GetSdkSession(logger);
    }

    public static async Task<string> GetSessionInfo<TResponse>(this AsyncUnaryCall<TResponse> response)
    {
        return (await response.GetSdkSession(logger: null).ConfigureAwait(false)).GetSessionInfo();
    }
}
