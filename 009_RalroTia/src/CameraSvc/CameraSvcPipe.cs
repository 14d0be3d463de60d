/*
 * Sends one JSON request over a local named pipe and reads one JSON reply back. Each call opens
 * its own client connection and switches it to message read mode. It then writes the serialized
 * request and reads chunks until the pipe reports the message complete. The reply is deserialized
 * into a CameraSvcResponse carrying a status code and a result. JSON and I/O failures inside the
 * exchange become client status codes, while other exceptions propagate to the caller.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO.Pipes;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

using Obrotec.Logging;

using Microsoft.Extensions.Logging;

namespace RalroTia.CameraSvc;

internal sealed class CameraSvcPipe
{
    private static readonly ILogger Logger = LogFactory.CreateLogger<CameraSvcPipe>();

    private const string PipeName = "obrotec_system";

    [UnconditionalSuppressMessage(
        "Trimming",
        "IL2026:RequiresUnreferencedCode",
        Justification = "JsonSerializerIsReflectionEnabledByDefault=true keeps reflection-based serialization functional under partial trimming; TRequest/TResponse properties are preserved via DynamicallyAccessedMembers on the type parameters.")]
    public static async Task<CameraSvcResponse<TResponse>> Request<
        [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicProperties)] TRequest,
        [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicProperties)] TResponse>(
        TRequest request,
        CancellationToken cancellationToken)
    {
        using NamedPipeClientStream client = new(
            ".",
            PipeName,
            PipeDirection.InOut,
            PipeOptions.Asynchronous,
            System.Security.Principal.TokenImpersonationLevel.Impersonation);

        // Connecting and setting ReadMode sit outside the try, so connection failures and
        // cancellation while connecting propagate instead of becoming a status code.
        await client.ConnectAsync(cancellationToken);
        client.ReadMode = PipeTransmissionMode.Message;

        try
        {
            // The writer is disposed only when the try block ends, after the reply has been read,
            // because disposing it also closes the pipe stream.
            await using StreamWriter writer = new(
                stream: client,
                encoding: Encoding.ASCII,
                bufferSize: 2048);

            // With AutoFlush off, the whole request goes out in the single explicit flush below.
            // ASCII is enough because the serializer's default encoder escapes non-ASCII
            // characters.
            writer.AutoFlush = false;

            // System.Text.Json write
            string json = JsonSerializer.Serialize(request);

            await writer.WriteAsync(json.AsMemory(), cancellationToken);
            await writer.FlushAsync(cancellationToken);
            
            // System.Text.Json read
            string resp = await ReadMsg(client, cancellationToken);

            Logger.LogTrace("Received response: {Response}", resp);

            // A literal JSON null deserializes to null and is reported as CLIENT_JSON_ERROR with a
            // default result.
            return JsonSerializer.Deserialize<CameraSvcResponse<TResponse>>(resp) ?? new CameraSvcResponse<TResponse>(CameraSvcStatus.CLIENT_JSON_ERROR, default!);
        }
        catch (Exception ex)
        {
            // Cancellation during the write or read is neither a JSON nor an IO exception, so it
            // falls to the last arm and is rethrown.
            CameraSvcStatus status = ex switch
            {
                JsonException or NotSupportedException => CameraSvcStatus.CLIENT_JSON_ERROR,
                IOException => CameraSvcStatus.CLIENT_READ_ERROR,
                _ => CameraSvcStatus.CLIENT_ERROR
            };

            if (status == CameraSvcStatus.CLIENT_ERROR)
            {
                throw;
            }

            return new CameraSvcResponse<TResponse>(status, default!);
        }
    }

    /// <summary>
    /// Appends up to 1024 characters per read until the pipe marks the message complete. A
    /// zero-length read means the server closed the pipe, and the text gathered so far is returned.
    /// leaveOpen keeps the stream open for the caller's writer.
    /// </summary>
    private static async Task<string> ReadMsg(NamedPipeClientStream client, CancellationToken cancellationToken)
    {
        // detectEncoding: true matters for BOM handling only. Reads remain UTF-8.
        using StreamReader reader = new(client, encoding: null, detectEncodingFromByteOrderMarks: true, bufferSize: -1, leaveOpen: true);

        StringBuilder stringBuilder = new();
        char[] buffer = new char[1024];
        do
        {
            int resultLength = await reader.ReadAsync(buffer.AsMemory(), cancellationToken);

            // pipe closed
            if (resultLength == 0)
            {
                break;
            }

            stringBuilder.Append(buffer[..resultLength]);
        } while (!client.IsMessageComplete);

        return stringBuilder.ToString();
    }
}

#pragma warning disable CA1711 // Uses established "Response" suffix
/// <summary>
/// The JSON keys status_code and result map onto these two properties.
/// </summary>
internal record CameraSvcResponse<T>(
#pragma warning restore CA1711
    [property: System.Text.Json.Serialization.JsonPropertyName("status_code")]
    CameraSvcStatus StatusCode,

    [property: System.Text.Json.Serialization.JsonPropertyName("result")]
    T Result);
