/*
 * Holds Sync products in a case-insensitive dictionary guarded by one lock, alongside per-product
 * lists of pending change waiters. Apply turns Sync events into a full reseed or a single upsert;
 * event-sourced changes complete the waiters for the affected UUIDs, while read-sourced ones only
 * update the cache. The wait is armed when WaitForChangeAsync returns, so a caller can arm it
 * before triggering a change and then await it with a timeout; each waiter removes itself from its
 * list when it ends. SeedVersion grows by one on each reseed, so comparing two readings shows
 * whether the inventory was replaced in between.
 */
using Garlanix.Proto;

using Microsoft.Extensions.Logging;

namespace CydaRix.WindowsMtrService.Domain.GarlanixSyncLocal;

/// <summary>
/// The product inventory as last read from or pushed by Sync, keyed by UUID (case ignored). A
/// connection event carries the full snapshot and reseeds the cache; a product event upserts that
/// product and wakes the callers waiting for a change to it.
/// </summary>
public sealed class GarlanixSyncProductCache
{
    public GarlanixSyncProductCache(ILogger logger, TimeProvider? clock = null)
    {
        _logger = logger;
        _clock = clock ?? TimeProvider.System;
    }

    public bool IsSeeded => SeedVersion > 0;

    /// <summary>
    /// Bumped by every seed, so a caller can tell whether a reseed happened in between.
    /// </summary>
    public long SeedVersion => Interlocked.Read(ref _seedVersion);

    public int Count
    {
        get { lock (_gate) return _products.Count; }
    }

    public GarlanixSyncRoomInfo? Room
    {
        get { lock (_gate) return _room; }
    }

    public IReadOnlyList<GarlanixSyncProductInfo> Snapshot()
    {
        lock (_gate) return _products.Values.Select(entry => entry.Info).ToList();
    }

    /// <summary>
    /// The out values are copied under the lock; on a miss, info is null and entryInfo is default.
    /// </summary>
    public bool TryGet(string productUuid, out GarlanixSyncProductInfo info, out CacheEntryInfo entryInfo)
    {
        lock (_gate)
        {
            if (_products.TryGetValue(productUuid, out var entry))
            {
                (info, entryInfo) = entry;
                return true;
            }
        }

        info = null!;
        entryInfo = default;
        return false;
    }

    /// <summary>
    /// Stamps the entry with the current clock time; only Event-sourced upserts wake waiters, and
    /// they do so after the lock is released.
    /// </summary>
    public void Upsert(GarlanixSyncProductInfo info, CacheSource source)
    {
        lock (_gate) _products[info.Uuid] = (info, new CacheEntryInfo(_clock.GetUtcNow(), source));
        if (source == CacheSource.Event)
            Wake(info.Uuid);
    }

    /// <summary>
    /// Replaces the whole inventory.
    /// </summary>
    public void Seed(IEnumerable<GarlanixSyncProductInfo> products) => Seed(products, CacheSource.Read);

    /// <summary>
    /// Removing a product does not wake its waiters.
    /// </summary>
    public void Remove(string productUuid)
    {
        lock (_gate) _products.Remove(productUuid);
    }

    public void SetRoom(GarlanixSyncRoomInfo room)
    {
        lock (_gate) _room = room;
    }

    /// <summary>
    /// The wait is armed when this returns, so a change applied right after counts. True when an
    /// event changed the product within the timeout, false when none did.
    /// </summary>
    public Task<bool> WaitForChangeAsync(string productUuid, TimeSpan timeout, CancellationToken ct)
    {
        // Asynchronous continuations keep Wake's TrySetResult from running the waiting callers
        // inline on the thread that applies events.
        var changed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        lock (_gate)
        {
            if (!_waiters.TryGetValue(productUuid, out var waiters))
                _waiters[productUuid] = waiters = [];
            waiters.Add(changed);
        }

        return WaitAsync(productUuid, changed, timeout, ct);
    }

    public void Apply(Event syncEvent)
    {
        switch (syncEvent.PayloadCase)
        {
            case Event.PayloadOneofCase.ProductsSnapshotEvent:
                var products = syncEvent.ProductsSnapshotEvent.Products.Select(GarlanixSyncMapper.ToProductInfo).ToList();
                Seed(products, CacheSource.Event);
                _logger.LogDebug("Sync connection event reseeded the cache with {ProductCount} product(s)", products.Count);
                foreach (var product in products)
                    Wake(product.Uuid);
                break;
            // A change event without a product is ignored.
            case Event.PayloadOneofCase.ProductChangedEvent when syncEvent.ProductChangedEvent.Product is not null:
                Upsert(GarlanixSyncMapper.ToProductInfo(syncEvent.ProductChangedEvent.Product), CacheSource.Event);
                break;
        }
    }

    /// <summary>
    /// Every product of one seed gets the same timestamp and source, and the version is bumped
    /// inside the same lock as the replacement.
    /// </summary>
    private void Seed(IEnumerable<GarlanixSyncProductInfo> products, CacheSource source)
    {
        var entryInfo = new CacheEntryInfo(_clock.GetUtcNow(), source);
        lock (_gate)
        {
            _products.Clear();
            foreach (var product in products)
                _products[product.Uuid] = (product, entryInfo);
            Interlocked.Increment(ref _seedVersion);
        }
    }

    private async Task<bool> WaitAsync(string productUuid, TaskCompletionSource<bool> changed, TimeSpan timeout, CancellationToken ct)
    {
        try
        {
            // Cancellation reaches the caller as an exception; only a timeout becomes false.
            return await changed.Task.WaitAsync(timeout, _clock, ct).ConfigureAwait(false);
        }
        catch (TimeoutException)
        {
            return false;
        }
        finally
        {
            // Drops this waiter, and the product's list once it is empty, whether the wait
            // completed, timed out or was cancelled; after a Wake, the list may already be gone.
            lock (_gate)
            {
                if (_waiters.TryGetValue(productUuid, out var waiters) && waiters.Remove(changed) && waiters.Count == 0)
                    _waiters.Remove(productUuid);
            }
        }
    }

    private void Wake(string productUuid)
    {
        List<TaskCompletionSource<bool>>? waiters;
        // The whole list is detached under the lock and completed outside it, so each waiter
        // completes once and new waiters start a fresh list.
        lock (_gate) _waiters.Remove(productUuid, out waiters);
        foreach (var changed in waiters ?? [])
            changed.TrySetResult(true);
    }

    private readonly ILogger _logger;
    private readonly TimeProvider _clock;
    private readonly object _gate = new();
    private readonly Dictionary<string, (GarlanixSyncProductInfo Info, CacheEntryInfo EntryInfo)> _products = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, List<TaskCompletionSource<bool>>> _waiters = new(StringComparer.OrdinalIgnoreCase);
    private GarlanixSyncRoomInfo? _room;
    private long _seedVersion;
}
