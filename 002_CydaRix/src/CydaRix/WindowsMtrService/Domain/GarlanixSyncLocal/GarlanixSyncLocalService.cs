/*
 * Connects a product-management interface to the remote module through one session object and an
 * in-memory product cache. Hosted-service start subscribes to session events and starts the
 * session; events are applied to the cache, and each reconnect may reseed the inventory. Reads
 * check the cache first, seed the whole inventory once if it was never seeded, and otherwise read
 * a single product by UUID. Every remote call passes through RequestAsync, which refuses when the
 * integration is disabled. Changes to one product are serialized by a per-UUID semaphore.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using Garlanix.Proto;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace CydaRix.WindowsMtrService.Domain.GarlanixSyncLocal;

/// <summary>
/// Implementation of <see cref="IGarlanixSyncLocalService"/> backed by the Logitech Sync local
/// service WebSocket.
///
/// <para><b>Shared-state discipline:</b>
/// <list type="bullet">
///   <item><description><see cref="_cache"/> holds the inventory. Sync events, inventory reads,
///   and point reads all funnel through it.</description></item>
///   <item><description><see cref="_productLocks"/> (one <see cref="SemaphoreSlim"/> per product)
///   serializes mutations on the *same* product. Mutations on different products run
///   concurrently.</description></item>
///   <item><description><see cref="_protoApiVersion"/> is read once and then reused.</description></item>
/// </list>
/// </para>
/// </summary>
public sealed partial class GarlanixSyncLocalService : IGarlanixSyncLocalService, IHostedService, IAsyncDisposable
{
    /// <summary>
    /// MutateAsync waits this long for a change event after a successful command before falling
    /// back to the cached state.
    /// </summary>
    private static readonly TimeSpan MutationConfirmationWindow = TimeSpan.FromSeconds(5);

    private readonly GarlanixSyncOptions _options;
    private readonly GarlanixSyncSession _session;
    private readonly GarlanixSyncProductCache _cache;
    private readonly ILogger<GarlanixSyncLocalService> _logger;
    /// <summary>
    /// Keys are compared ignoring case, so differently cased spellings of one UUID share a lock.
    /// Entries are never removed; all of them are disposed in DisposeAsync.
    /// </summary>
    private readonly ConcurrentDictionary<string, SemaphoreSlim> _productLocks = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// An empty string means not yet known. GetProtoApiVersionAsync stores only what it reads, so
    /// an empty response leaves it empty and causes another request on the next call.
    /// </summary>
    private string _protoApiVersion = string.Empty;

    public GarlanixSyncLocalService(
        GarlanixSyncOptions options,
        IGarlanixSyncWebSocketFactory socketFactory,
        ILogger<GarlanixSyncLocalService> logger,
        TimeProvider? clock = null)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        // The cache and the rate budget receive the same optional clock, so both measure time from
        // one source.
        _cache = new GarlanixSyncProductCache(logger, clock);
        _session = new GarlanixSyncSession(options, socketFactory, logger, new GarlanixSyncRateBudget(clock));
    }

    /// <summary>
    /// Exposed for the hosted service and tests so they can reason about cache state without
    /// round-tripping through the module.
    /// </summary>
    internal GarlanixSyncProductCache Cache => _cache;

    /// <inheritdoc/>
    public Task StartAsync(CancellationToken cancellationToken)
    {
        // When disabled, no handlers are attached and the session is never started. Any later
        // remote call then throws from RequestAsync.
        if (!_options.Enabled)
        {
            _logger.LogInformation("Logitech Sync integration is disabled by configuration");
            return Task.CompletedTask;
        }

        // Handlers are attached before Start so that events and reconnects raised as soon as the
        // session runs are not lost.
        _session.EventReceived += OnSyncEvent;
        _session.Reconnected += ResyncAsync;

        _session.Start();
        _logger.LogInformation("Logitech Sync session starting against {Endpoint}", _options.Endpoint);
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public async Task StopAsync(CancellationToken cancellationToken)
    {
        _session.EventReceived -= OnSyncEvent;
        _session.Reconnected -= ResyncAsync;
        // The handlers are detached first, so no event or resync reaches the cache while the
        // session is being disposed.
        await _session.DisposeAsync().ConfigureAwait(false);
        _logger.LogInformation("Logitech Sync session stopped");
    }

    /// <inheritdoc/>
    public GarlanixSyncStatus GetStatus()
    {
        // Connected is false whenever the integration is disabled, whatever the session reports,
        // and LastError is then replaced by a fixed message.
        return new GarlanixSyncStatus
        {
            Enabled = _options.Enabled,
            Connected = _options.Enabled && _session.IsConnected,
            Endpoint = _options.Endpoint.ToString(),
            ProtoApiVersion = _protoApiVersion,
            LastHeartbeatUtc = _session.LastHeartbeatUtc,
            CachedProductCount = _cache.Count,
            LastError = _options.Enabled ? _session.LastError : "Disabled by configuration",
        };
    }

    /// <inheritdoc/>
    public async Task<IReadOnlyList<GarlanixSyncProductInfo>> ListProductsAsync(CancellationToken ct)
    {
        // Once seeded, listings come from the cache snapshot with no remote call. Only the first
        // listing, or one made before any seed, triggers a full inventory read.
        if (_cache.IsSeeded)
        {
            return _cache.Snapshot();
        }

        await SeedInventoryAsync(ct).ConfigureAwait(false);
        return _cache.Snapshot();
    }

    /// <inheritdoc/>
    public async Task<GarlanixSyncProductInfo> GetProductAsync(string productUuid, CancellationToken ct)
    {
        // The value returned by Require replaces the argument, so the checks below and the direct
        // read use that value.
        productUuid = CydaRix.WindowsMtrService.Domain.UsbControl.UsbDeviceIdentity.Require(productUuid, nameof(productUuid));

        // Lookup order: the cache first, then a one-time full seed if nothing has been seeded,
        // then a direct by-UUID read.
        if (_cache.TryGet(productUuid, out var cached, out _))
        {
            return cached;
        }

        if (!_cache.IsSeeded)
        {
            await SeedInventoryAsync(ct).ConfigureAwait(false);
            if (_cache.TryGet(productUuid, out cached, out _))
            {
                return cached;
            }
        }

        // The product may have connected after the last seed. Sync identifies it by UUID even
        // when the inventory listing has not been refreshed, so a direct read is authoritative.
        return await ReadProductFromSyncAsync(productUuid, ct).ConfigureAwait(false);
    }

    private async Task<GarlanixSyncProductInfo> ReadProductFromSyncAsync(string productUuid, CancellationToken ct)
    {
        var response = await ProductRequestAsync(new ProductRequest
        {
            GetProductByIdRequest = new GetProductByIdRequest { ProductUuid = productUuid },
        }, ct).ConfigureAwait(false);

        var body = response.GetProductByIdResponse;
        // Remote errors and a missing product body are both reported as not found rather than as a
        // remote failure.
        if (body.Errors.Count > 0 || body.Product is null)
        {
            throw new GarlanixSyncNotFoundException(
                $"No Logitech product with UUID '{Sanitize(productUuid)}' is connected to this host.");
        }

        var info = GarlanixSyncMapper.ToProductInfo(body.Product);
        // Storing the direct read means the next GetProductAsync for this UUID is served from the
        // cache.
        _cache.Upsert(info, CacheSource.Read);
        return info;
    }

    private async Task SeedInventoryAsync(CancellationToken ct)
    {
        var response = await ProductRequestAsync(new ProductRequest
        {
            GetAllProductsRequest = new GetAllProductsRequest(),
        }, ct).ConfigureAwait(false);

        var body = response.GetAllProductsResponse;
        // Errors abort before the cache is touched, so a failed listing leaves the cache as it
        // was.
        EnsureNoErrors(body.Errors, "list products");
        _cache.Seed(body.Products.Select(GarlanixSyncMapper.ToProductInfo));
    }

    /// <inheritdoc/>
    public async Task<GarlanixSyncProductConfiguration> GetProductConfigurationAsync(string productUuid, CancellationToken ct)
    {
        // This call exists only to reject an unknown UUID with not found; its result is discarded.
        await GetProductAsync(productUuid, ct).ConfigureAwait(false);

        var response = await ProductRequestAsync(new ProductRequest
        {
            GetProductConfigurationRequest = new GetProductConfigurationRequest { ProductUuid = productUuid },
        }, ct).ConfigureAwait(false);

        var body = response.GetProductConfigurationResponse;
        EnsureNoErrors(body.Errors, "read the product configuration");
        return GarlanixSyncMapper.ToProductConfiguration(body);
    }

    /// <inheritdoc/>
    public async Task<GarlanixSyncRoomInfo> GetRoomInformationAsync(CancellationToken ct)
    {
        try
        {
            var response = await RequestAsync(new Garlanix.Proto.Request
            {
                RoomRequest = new RoomRequest { GetRoomInformationRequest = new GetRoomInformationRequest() },
            }, ct).ConfigureAwait(false);

            var body = response.RoomResponse.GetRoomInformationResponse;
            EnsureNoErrors(body.Errors, "read room information");
            // A response without room information still yields an empty room object, and that
            // object is cached like a real one.
            var info = body.RoomInformation is null ? new GarlanixSyncRoomInfo() : GarlanixSyncMapper.ToRoomInfo(body.RoomInformation);
            _cache.SetRoom(info);
            return info;
        }
        catch (GarlanixSyncRateLimitedException) when (_cache.Room is not null)
        {
            // Room information is supplementary; serve the cached copy rather than failing
            // a healthy read when the module's local rate limit is momentarily exhausted.
            return _cache.Room;
        }
    }

    /// <inheritdoc/>
    public async Task<GarlanixSyncHostInfo> GetHostInformationAsync(CancellationToken ct)
    {
        var response = await RequestAsync(new Garlanix.Proto.Request
        {
            ConfigurationRequest = new Garlanix.Proto.GarlanixSyncConfigurationRequest { GetHostInformationRequest = new GetHostInformationRequest() },
        }, ct).ConfigureAwait(false);

        var body = response.ConfigurationResponse.GetHostInformationResponse;
        EnsureNoErrors(body.Errors, "read host information");
        // This uses whatever version is already stored, which is empty if no version read has
        // succeeded; this method does not fetch it.
        var protoApiVersion = _protoApiVersion ?? string.Empty;
        return body.Information is null
            ? new GarlanixSyncHostInfo { ProtoApiVersion = protoApiVersion }
            : GarlanixSyncMapper.ToHostInfo(body.Information, protoApiVersion);
    }

    /// <inheritdoc/>
    public async Task RebootProductAsync(string productUuid, CancellationToken ct)
    {
        // The product is read before the lock is taken, both to reject unknown UUIDs and to supply
        // its model to the reboot request.
        var product = await GetProductAsync(productUuid, ct).ConfigureAwait(false);

        // Only one reboot can be in flight for a given product.
        var gate = LockFor(productUuid);
        await gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            var response = await ProductRequestAsync(new ProductRequest
            {
                SendProductRebootRequest = new SendProductRebootRequest
                {
                    ProductUuid = productUuid,
                    ProductModel = GarlanixSyncMapper.ParseModel(product.Model),
                },
            }, ct).ConfigureAwait(false);

            var body = response.SendProductRebootResponse;
            EnsureNoErrors(body.Errors, "reboot the product");
            // An empty error list alone is not enough: Success must also be true, or the reboot is
            // reported as refused with no error entries.
            if (!body.Success)
            {
                throw new GarlanixSyncRemoteException(
                    $"Logitech Sync did not accept the reboot for '{Sanitize(productUuid)}'.",
                    System.Array.Empty<GarlanixSyncError>());
            }

            // The entry is dropped so that the next read fetches fresh state instead of serving
            // pre-reboot data.
            _cache.Remove(productUuid);
            _logger.LogInformation("Rebooted Logitech product {ProductUuid}", Sanitize(productUuid));
        }
        finally
        {
            gate.Release();
        }
    }

    private async Task<string> GetProtoApiVersionAsync(CancellationToken ct)
    {
        if (!string.IsNullOrEmpty(_protoApiVersion))
        {
            return _protoApiVersion;
        }

        var response = await RequestAsync(new Garlanix.Proto.Request
        {
            ProtoVersionRequest = new ProtoVersionRequest(),
        }, ct).ConfigureAwait(false);

        // A missing version response leaves an empty string, so the next call asks again.
        _protoApiVersion = response.ProtoVersionResponse?.ProtoApiVersion ?? string.Empty;
        return _protoApiVersion;
    }

    private async Task<ProductResponse> ProductRequestAsync(ProductRequest request, CancellationToken ct)
    {
        var response = await RequestAsync(new Garlanix.Proto.Request { ProductRequest = request }, ct).ConfigureAwait(false);
        return response.ProductResponse;
    }

    private async Task<Garlanix.Proto.Response> RequestAsync(Garlanix.Proto.Request request, CancellationToken ct)
    {
        // This is the single guard for every remote call in this class, so disabled hosts fail
        // fast with an unavailable error instead of touching the session.
        if (!_options.Enabled)
        {
            throw new GarlanixSyncUnavailableException("The Logitech Sync integration is disabled on this host.", null);
        }

        return await _session.RequestAsync(request, ct).ConfigureAwait(false);
    }

    private static void EnsureNoErrors(IEnumerable<Error> errors, string operation)
    {
        // Errors are mapped first. An empty mapped list returns normally, and any entries are
        // combined into one remote exception that carries the full list.
        var syncErrors = GarlanixSyncMapper.ToErrors(errors);
        if (syncErrors.Count == 0)
        {
            return;
        }

        throw new GarlanixSyncRemoteException(
            $"Logitech Sync failed to {operation}. {GarlanixSyncErrorCodes.Describe(syncErrors)}",
            syncErrors);
    }

    /// <summary>
    /// GetOrAdd may run the factory more than once under contention, but only one semaphore is
    /// stored and returned for a key. The semaphore allows one holder at a time.
    /// </summary>
    private SemaphoreSlim LockFor(string productUuid) => _productLocks.GetOrAdd(productUuid, _ => new SemaphoreSlim(1, 1));

    /// <summary>
    /// This runs as the session's Reconnected handler with no caller token, so it catches its own
    /// failures and bounds its read with a local timeout.
    /// </summary>
    private async Task ResyncAsync()
    {
        try
        {
            var seedVersionBefore = _cache.SeedVersion;

            // A device-connection event on the new connection carries its own full snapshot, so
            // reading the inventory here first would be a second full read for nothing. Give the
            // module a grace period; if a connection event already reseeded the cache we stop.
            await Task.Delay(_options.ConnectionEventGrace, System.Threading.CancellationToken.None)
                .ConfigureAwait(false);

            // If SeedVersion changed during the delay, something reseeded the cache in the
            // meantime, so the full read is skipped.
            if (_cache.SeedVersion != seedVersionBefore)
            {
                _logger.LogDebug(
                    "Skipped the Logitech inventory read after reconnect; the connection event reported {ProductCount} product(s)",
                    _cache.Count);
                return;
            }

            using var timeout = new CancellationTokenSource(_options.RequestTimeout);
            await SeedInventoryAsync(timeout.Token).ConfigureAwait(false);
            _logger.LogInformation("Resynced {ProductCount} Logitech product(s)", _cache.Count);
        }
        catch (GarlanixSyncRateLimitedException rateLimited)
        {
            _logger.LogInformation("Inventory resync deferred: {Message} Serving {ProductCount} cached product(s).",
                rateLimited.Message, _cache.Count);
        }
        catch (Exception ex) when (ex is GarlanixSyncException or OperationCanceledException)
        {
            _logger.LogDebug(ex, "Resync after reconnect did not complete");
        }
    }

    private void OnSyncEvent(Event syncEvent)
    {
        // Every event goes straight to the cache; this class keeps no other event state.
        _cache.Apply(syncEvent);
    }

    /// <summary>
    /// Converts identifiers into log-safe text. UUIDs and client identifiers arrive over the
    /// network.
    /// </summary>
    public static string Sanitize(string? value)
    {
        // Null and empty both become the placeholder "<empty>".
        if (string.IsNullOrEmpty(value))
        {
            return "<empty>";
        }

        var builder = new StringBuilder(value.Length);
        foreach (var ch in value)
        {
            // ASCII letters, digits and "-", "_", ".", ":" are kept, and every other character
            // becomes "_". For example, "ab c/1" becomes "ab_c_1".
            builder.Append(char.IsAsciiLetterOrDigit(ch) || ch is '-' or '_' or '.' or ':' ? ch : '_');
        }

        return builder.ToString();
    }

    public async ValueTask DisposeAsync()
    {
        // The session is disposed before the per-product semaphores.
        await _session.DisposeAsync().ConfigureAwait(false);
        foreach (var gate in _productLocks.Values)
        {
            gate.Dispose();
        }
    }
}
