/*
 * Keeps one WebSocket session with the local Sync service and matches requests to their responses
 * over it. Start launches a background pump that connects, reads and dispatches frames, and
 * reconnects with growing delays. RequestAsync first reserves rate budget and tags the request
 * with a fresh user context. It then parks a completion in _pending, sends, and waits for the pump
 * to complete that entry. Responses and status-only frames are acknowledged by guid and matched by
 * user context, while events go to EventReceived. Caller sends and pump acks share one semaphore
 * so whole frames are written one at a time.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.WebSockets;

using Google.Protobuf;

using Garlanix.Proto;

using Microsoft.Extensions.Logging;

namespace CydaRix.WindowsMtrService.Domain.GarlanixSyncLocal;

public sealed class GarlanixSyncSession : IAsyncDisposable {
    public GarlanixSyncSession(
        GarlanixSyncOptions options,
        IGarlanixSyncWebSocketFactory socketFactory,
        ILogger logger,
        GarlanixSyncRateBudget? budget = null
    ) {
        _options = options;
        _socketFactory = socketFactory;
        _logger = logger;
        // Without an injected budget, each session tracks its own limits.
        _budget = budget ?? new GarlanixSyncRateBudget();
    }

    public GarlanixSyncRateBudget Budget => _budget;

    /// <summary>
    /// False before the pump's first successful connect and after DisposeSocket clears the socket.
    /// </summary>
    public bool IsConnected => _socket?.IsOpen ?? false;
    public string? LastError { get; private set; }
    public DateTime? LastHeartbeatUtc { get; private set; }

    public event Action<Event>? EventReceived;
    /// <summary>
    /// Fires after every successful connect, the first one included, on the thread pool so the pump
    /// is not held up.
    /// </summary>
    public event Func<Task>? Reconnected;

    /// <summary>
    /// A repeat call returns without starting a second pump. Until the pump connects, RequestAsync
    /// throws unavailable because _socket is only set by the pump.
    /// </summary>
    public void Start() {
        if( _pump is not null )
            return;

        _pump = Task.Run( RunAsync );
    }

    public async Task<Response> RequestAsync( Request request, CancellationToken ct ) {
        // The socket is read once, so a reconnect during the request does not switch sockets
        // midway.
        IGarlanixSyncWebSocket? socket = _socket;
        if( socket?.IsOpen != true )
            throw new GarlanixSyncUnavailableException(
                $"Logitech Sync is not connected on {_options.Endpoint}. "
                + "Confirm the Logitech Sync service is installed and running on this host."
            );

        string userContext = Guid.NewGuid().ToString( "N" );
        string requestKind = GarlanixSyncRateBudget.Describe( request );

        // This may sleep for up to 2 s or throw the rate-limited exception before anything is
        // registered or sent.
        await _budget.ReserveAsync( requestKind, ct ).ConfigureAwait( false );

        // Asynchronous continuations keep the waiting caller from resuming on the pump's read loop
        // when Complete sets the result.
        var completion = new TaskCompletionSource<GarlanixSyncMessage>( TaskCreationOptions.RunContinuationsAsynchronously );
        // The entry is registered before sending, so even an immediate reply finds it.
        _pending[userContext] = completion;
        Stopwatch stopwatch = Stopwatch.StartNew();
        // Stays false if SendAsync throws, and in that case the finally block refunds the budget.
        bool reachedSync = false;

        try {
            var message = new GarlanixSyncMessage {
                Header = new Header {
                    Timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                    UserContext = userContext
                },
                Request = request
            };

            await SendAsync( socket, message, ct ).ConfigureAwait( false );
            reachedSync = true;
            _logger.LogDebug(
                "Sent Logitech Sync {RequestKind} request with context {UserContext}",
                requestKind,
                userContext
            );

            // Ends the wait on caller cancellation, on session shutdown, or after RequestTimeout,
            // whichever comes first.
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource( ct, _shutdown.Token );
            timeout.CancelAfter( _options.RequestTimeout );
            GarlanixSyncMessage response;
            try {
                response = await completion.Task
                    .WaitAsync( timeout.Token )
                    .ConfigureAwait( false );
            }
            catch( OperationCanceledException ) when( !ct.IsCancellationRequested ) {
                InvalidateConnection(
                    $"Logitech Sync did not answer {requestKind} request {userContext} "
                    + $"within {_options.RequestTimeout.TotalSeconds:0}s."
                );
                throw new GarlanixSyncTimeoutException(
                    $"Logitech Sync did not answer within {_options.RequestTimeout.TotalSeconds:0}s."
                );
            }

            stopwatch.Stop();
            // A frame without a header counts as status 0, which means success.
            uint responseStatus = response.Header?.Status ?? 0;
            _logger.LogDebug(
                "Received Logitech Sync {MessageCase} for {RequestKind} context {UserContext} " + "after {ElapsedMs}ms with transport status {Status}",
                response.MessageCase,
                requestKind,
                userContext,
                stopwatch.ElapsedMilliseconds,
                responseStatus
            );
            ThrowOnQosStatus( responseStatus, requestKind, userContext );
            // Status 0 with no Response payload is reported as a remote error. A non-zero status
            // has already thrown above.
            return response.Response
                   ?? throw new GarlanixSyncRemoteException(
                       "Logitech Sync returned a frame carrying neither a response nor a status.",
                       Array.Empty<GarlanixSyncError>()
                   );
        }
        finally {
            // Runs on every path, so timed-out or failed requests leave no entry behind and a late
            // reply is dropped by Complete.
            _pending.TryRemove( userContext, out _ );
            if( !reachedSync )
                _budget.Refund( requestKind );
        }
    }

    /// <summary>
    /// Status 0 returns normally, and 503 and 504 map to the overloaded and timeout exceptions.
    /// Status 1500 restarts the local window for the kind so the next reservation waits the full
    /// window. Any other value is logged and thrown as a remote error.
    /// </summary>
    private void ThrowOnQosStatus( uint status, string requestKind, string userContext ) {
        switch( status ) {
            case 0:
                return;
            case StatusServiceUnavailable:
                throw new GarlanixSyncOverloadedException(
                    "Logitech Sync is overloaded and shed the request (status 503). "
                    + "Retry shortly."
                );
            case StatusGatewayTimeout:
                throw new GarlanixSyncTimeoutException(
                    "Logitech Sync timed out while processing the request (status 504)."
                );
            case StatusTooManyRequests: {
                TimeSpan window = _budget.PenaliseFromRemote( requestKind );
                _logger.LogWarning(
                    "Logitech Sync rate limited {RequestKind} (status 1500) for context "
                    + "{UserContext}. Documented window is {WindowSeconds}s; local budget "
                    + "resynchronised.",
                    requestKind,
                    userContext,
                    window.TotalSeconds
                );
                throw new GarlanixSyncRateLimitedException(
                    requestKind,
                    window,
                    $"Logitech Sync rate limited {requestKind} (status 1500). "
                    + $"This API accepts one call every {window.TotalSeconds:0.###}s."
                );
            }
        }

        _logger.LogWarning(
            "Logitech Sync returned undocumented transport status {Status} for "
            + "{RequestKind} request {UserContext}",
            status,
            requestKind,
            userContext
        );
        throw new GarlanixSyncRemoteException(
            $"Logitech Sync returned unexpected transport status {status}.",
            Array.Empty<GarlanixSyncError>()
        );
    }

    // Local only. Discarding the socket makes the pump's read fault and reconnect;
    // nothing is sent to the device.
    private void InvalidateConnection( string reason ) {
        // RunAsync clears this on its next successful connect.
        LastError = reason;
        _logger.LogWarning(
            "{Reason} Resetting the local Sync WebSocket before the next request.",
            reason
        );
        DisposeSocket();
    }

    /// <summary>
    /// The semaphore is acquired outside the try, so a cancelled wait propagates without a release.
    /// Send failures other than cancellation are wrapped as unavailable.
    /// </summary>
    private async Task SendAsync( IGarlanixSyncWebSocket socket, GarlanixSyncMessage message, CancellationToken ct ) {
        await _sendLock.WaitAsync( ct ).ConfigureAwait( false );
        try {
            await socket.SendAsync( message.ToByteArray(), ct ).ConfigureAwait( false );
        }
        catch( Exception ex ) when( ex is not OperationCanceledException ) {
            throw new GarlanixSyncUnavailableException( "Failed to send to Logitech Sync.", ex );
        }
        finally {
            _sendLock.Release();
        }
    }

    /// <summary>
    /// Each pass creates a socket, connects, publishes it, resets the backoff, fires Reconnected
    /// and reads until the peer closes or a listed error occurs. It then fails waiters, disposes
    /// the socket and waits. Exception types not caught here leave the method and end the pump.
    /// </summary>
    private async Task RunAsync() {
        int attempt = 0;
        while( !_shutdown.IsCancellationRequested ) {
            try {
                IGarlanixSyncWebSocket socket = _socketFactory.Create();
                await socket.ConnectAsync( _options.Endpoint, _shutdown.Token ).ConfigureAwait( false );
                // Published only after ConnectAsync succeeds, so RequestAsync never sees a
                // half-connected socket.
                _socket = socket;
                LastError = null;
                attempt = 0;
                _logger.LogInformation( "Connected to Logitech Sync on {Endpoint}", _options.Endpoint );
                if( Reconnected is not null )
                    _ = Task.Run(
                        () => Reconnected?.Invoke() ?? Task.CompletedTask
                    );
                await ReadLoopAsync( socket ).ConfigureAwait( false );
            }
            catch( OperationCanceledException ) when( _shutdown.IsCancellationRequested ) {
                break;
            }
            catch( WebSocketException ex ) {
                RecordSessionDrop( ex );
            }
            catch( InvalidProtocolBufferException ex ) {
                RecordSessionDrop( ex );
            }
            catch( IOException ex ) {
                RecordSessionDrop( ex );
            }

            // Waiters get an error now rather than waiting out RequestTimeout.
            FailPending( "The Logitech Sync connection dropped before a response arrived." );
            DisposeSocket();

            if( _shutdown.IsCancellationRequested )
                return;

            // The multiplier follows 1, 2, 4, 8 and then stays at 8; with a 2 s ReconnectDelay the
            // waits are 2, 4, 8, 16, 16 seconds.
            TimeSpan delay = _options.ReconnectDelay * Math.Min( 1 << attempt, 8 );
            attempt = Math.Min( attempt + 1, 3 );
            try {
                await Task.Delay( delay, _shutdown.Token ).ConfigureAwait( false );
            }
            catch( OperationCanceledException ) {
                break;
            }
        }
    }

    private void RecordSessionDrop( Exception ex ) {
        LastError = ex.Message;
        _logger.LogDebug( ex, "Logitech Sync session dropped on {Endpoint}", _options.Endpoint );
    }

    private async Task ReadLoopAsync( IGarlanixSyncWebSocket socket ) {
        while( !_shutdown.IsCancellationRequested ) {
            // A null frame means the peer closed and ends the loop normally, while empty frames
            // are skipped.
            byte[]? frame = await socket.ReceiveAsync( _shutdown.Token ).ConfigureAwait( false );
            if( frame is null )
                return;
            if( frame.Length == 0 )
                continue;

            GarlanixSyncMessage message;
            try {
                message = GarlanixSyncMessage.Parser.ParseFrom( frame );
            }
            catch( InvalidProtocolBufferException ex ) {
                _logger.LogWarning( ex, "Discarded an unparseable frame from Logitech Sync" );
                continue;
            }

            // Awaited inline, so an ack send finishes before the next frame is read.
            await DispatchAsync( socket, message ).ConfigureAwait( false );
        }
    }

    private async Task DispatchAsync( IGarlanixSyncWebSocket socket, GarlanixSyncMessage message ) {
        switch( message.MessageCase ) {
            case GarlanixSyncMessage.MessageOneofCase.Response:
                // The ack goes out before completion. AckAsync swallows send failures, so the
                // waiter is completed either way.
                await AckAsync( socket, message.Header?.Guid ?? string.Empty ).ConfigureAwait( false );
                Complete( message );
                break;
            case GarlanixSyncMessage.MessageOneofCase.Pong:
                LastHeartbeatUtc = DateTime.UtcNow;
                break;
            case GarlanixSyncMessage.MessageOneofCase.Event:
                RaiseEvent( message.Event );
                break;
            // A None frame with status 0 or no header is ignored.
            case GarlanixSyncMessage.MessageOneofCase.None:
                // QoS rejections and un-acked errors arrive as a bare header with a status.
                if( message.Header?.Status > 0 ) {
                    await AckAsync( socket, message.Header.Guid ).ConfigureAwait( false );
                    Complete( message );
                }
                break;
        }
    }

    /// <summary>
    /// TryRemove hands each context to only one frame, so a duplicate reply, or one arriving after
    /// RequestAsync removed its entry, is logged and dropped.
    /// </summary>
    private void Complete( GarlanixSyncMessage message ) {
        string? userContext = message.Header?.UserContext;
        if( userContext is not null && _pending.TryRemove( userContext, out var completion ) ) {
            completion.TrySetResult( message );
            return;
        }

        _logger.LogDebug( "Dropped an uncorrelated Logitech Sync frame" );
    }

    /// <summary>
    /// Handlers run synchronously on the pump. Ordinary exceptions are logged so a throwing handler
    /// does not stop the read loop, while the listed critical types propagate.
    /// </summary>
    private void RaiseEvent( Event syncEvent ) {
        try {
            EventReceived?.Invoke( syncEvent );
        }
        catch( Exception ex ) when( ex is not (OperationCanceledException or OutOfMemoryException or StackOverflowException or AccessViolationException or AppDomainUnloadedException or BadImageFormatException or CannotUnloadAppDomainException) ) {
            _logger.LogWarning( ex, "A Logitech Sync event handler threw" );
        }
    }

    /// <summary>
    /// Nothing is sent when there is no guid. The ack header carries only a timestamp, not a user
    /// context.
    /// </summary>
    private async Task AckAsync( IGarlanixSyncWebSocket socket, string responseGuid ) {
        if( string.IsNullOrEmpty( responseGuid ) )
            return;

        var ack = new GarlanixSyncMessage {
            Header = new Header { Timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
            Ack = new Ack { ResponseGuid = responseGuid }
        };

        try {
            await SendAsync( socket, ack, _shutdown.Token ).ConfigureAwait( false );
        }
        catch( Exception ex ) when( ex is not OperationCanceledException ) {
            // The connection may already be gone. The message still answered its request.
            _logger.LogDebug( ex, "Failed to ack a Logitech Sync response" );
        }
    }

    /// <summary>
    /// Each entry is removed before it is faulted, so a concurrent Complete cannot also claim it.
    /// TrySetException leaves already-completed entries untouched.
    /// </summary>
    private void FailPending( string reason ) {
        foreach( var pending in _pending.Keys.Select( key =>
                     _pending.TryRemove( key, out var tcs ) ? tcs : null ).Where( pending => pending is not null ) )
            pending!.TrySetException( new GarlanixSyncUnavailableException( reason ) );
    }

    private void DisposeSocket() {
        // The exchange makes sure a given socket is disposed by one caller only, even when
        // InvalidateConnection, RunAsync and DisposeAsync overlap.
        Interlocked.Exchange( ref _socket, null )?.Dispose();
    }

    /// <summary>
    /// Only the first call acts. Cancelling shutdown and disposing the socket end the pump's
    /// pending receive, and the pump is given up to 5 s before the token source and semaphore are
    /// disposed.
    /// </summary>
    public async ValueTask DisposeAsync() {
        if( Interlocked.Exchange( ref _disposed, 1 ) == 1 )
            return;

        await _shutdown.CancelAsync().ConfigureAwait( false );
        FailPending( "The Logitech Sync session is shutting down." );
        DisposeSocket();
        if( _pump is not null ) {
            try {
                await _pump.WaitAsync( TimeSpan.FromSeconds( 5 ) ).ConfigureAwait( false );
            }
            catch( Exception ex ) when( ex is OperationCanceledException or TimeoutException ) {
            }
        }

        _shutdown.Dispose();
        _sendLock.Dispose();
    }

    private const uint StatusServiceUnavailable = 503;
    private const uint StatusGatewayTimeout = 504;
    /// <summary>
    /// Header status codes ThrowOnQosStatus recognises; 0 means success and any unlisted value is
    /// treated as undocumented.
    /// </summary>
    private const uint StatusTooManyRequests = 1500;

    private readonly GarlanixSyncOptions _options;
    private readonly IGarlanixSyncWebSocketFactory _socketFactory;
    private readonly ILogger _logger;
    private readonly GarlanixSyncRateBudget _budget;
    /// <summary>
    /// Keyed by user context. Entries are added by RequestAsync and removed by Complete, by
    /// FailPending or by RequestAsync's finally.
    /// </summary>
    private readonly ConcurrentDictionary<string, TaskCompletionSource<GarlanixSyncMessage>> _pending = new( StringComparer.Ordinal );
    private readonly SemaphoreSlim _sendLock = new( 1, 1 );
    private readonly CancellationTokenSource _shutdown = new();

    /// <summary>
    /// Written by the pump and cleared through Interlocked.Exchange; null while disconnected.
    /// </summary>
    private IGarlanixSyncWebSocket? _socket;

    private Task? _pump;
    private int _disposed;
}
