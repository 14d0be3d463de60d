/*
 * Server-side helpers for SDK session data on a gRPC ServerCallContext: a session is written back
 * as response headers, read from request headers, and turned into short or detailed strings for
 * logging.
 */
using Grpc.Core;
using Obrotec.Device.Model;
using Obrotec.Device.Model.Extensions;
using Microsoft.Extensions.Logging;
using System.Diagnostics.CodeAnalysis;
using SdkSessionExtension = Obrotec.Device.Model.Extensions.SdkSessionExtension;

namespace Obrotec.Device.Proxy.Usb.Extensions;

public static class ServerCallContextExtension
{
    public static async Task WriteCustomServerHeaders(this ServerCallContext context, SdkSession session)
    {
        await context.WriteResponseHeadersAsync(session.ToProxyHeaders()).ConfigureAwait(false);
    }
    public static SdkSession GetSdkSession(this ServerCallContext context, ILogger logger)
    {
        return context.RequestHeaders.GetSdkSession(logger);
    }
    public static string GetSessionInfo(this ServerCallContext context)
    {
        // Passes a null logger to the header parser.
        return context.GetSdkSession(null).GetSessionInfo();
    }
    public static string GetSessionDetails(this ServerCallContext context, ILogger logger)
    {
        string agent = context.RequestHeaders.Get("user-agent")?.Value;
        string agentSpec = string.IsNullOrWhiteSpace(agent)
            ? ""
            : ", agent='" + agent + "'";

        // The peer is left out when it is blank or equals "unknown" in any letter case, and the
        // agent is left out when blank; with both missing, the session details get an empty
        // suffix.
        string peerSpec = string.IsNullOrWhiteSpace(context.Peer)
            || context.Peer.Equals("unknown", StringComparison.OrdinalIgnoreCase)
            ? ""
            : ", peer='" + context.Peer + "'";

        return context.GetSdkSession(logger).GetSessionDetails(agentSpec + peerSpec);
    }
}
