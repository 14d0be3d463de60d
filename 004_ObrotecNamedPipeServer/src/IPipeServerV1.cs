/*
 * Defines an async-disposable pipe server contract: write-only callbacks keyed by a client Guid,
 * plus a Start method that takes a pipe name, a client limit and a payload limit.
 */
namespace Obrotec.NamedPipeServer;

using System.IO.Pipes;
using Obrotec.NamedPipeClient;
using Microsoft.Extensions.Logging;

public interface IPipeServerV1: IAsyncDisposable
{
    Func<Guid, CancellationToken, Task> OnConnect { set; }
    Func<Guid, CancellationToken, Task> OnDisconnect { set; }
    /// <summary>
    /// Gets the client Guid and a byte payload, and asynchronously returns a byte array.
    /// </summary>
    Func<Guid, byte[], CancellationToken, Task<byte[]>> OnQuery { set; }

    Task Start(
        string pipeName, 
        int maxClients, 
        int maxPayloadLength, 
        int pipeWriteTimeout = 10000, 
        CancellationToken ct = default);
}
