/*
 * Caches the result of an async update function and fetches it again when the cached value is null
 * or older than an expiry time, which is 5000 ms unless given. A one-slot semaphore serialises
 * GetCached, so concurrent callers queue behind a single refresh rather than each calling the
 * function.
 */
namespace Obrotec.Sdk.Devices;

internal class DeviceCache<T> : IDisposable
{
    private readonly SemaphoreSlim _semaphore = new(1, 1);
    private DateTime _lastUpdated = DateTime.MinValue;
    
    private readonly TimeSpan _defaultExpiryTime;
    private readonly Func<CancellationToken, Task<T>> _updateFunction;
    
    public DeviceCache(Func<CancellationToken, Task<T>> updateFunction, int defaultExpiryTime = 5000)
    {
        Previous = default;
        _updateFunction = updateFunction;
        _defaultExpiryTime = TimeSpan.FromMilliseconds(defaultExpiryTime);
    }
    
    public void Dispose()
    {
        _semaphore.Dispose();
        GC.SuppressFinalize(this);
    }
    
    public T Previous { get; private set; }

    public Task<T> GetCached(CancellationToken ct = default) => GetCached(_defaultExpiryTime, ct);
    
    public async Task<T> GetCached(TimeSpan expireAfter, CancellationToken ct = default)
    {
        await _semaphore.WaitAsync(ct).ConfigureAwait(false);

        try
        {
            // A zero or negative expireAfter fetches again on every call; with the 5000 ms
            // default, a value fetched at time t is reused until t+5 s.
            bool isExpired = TimeSpan.Zero >= expireAfter
                || DateTime.UtcNow > _lastUpdated.Add(expireAfter);

            if (Previous == null || isExpired)
            {
                Previous = await _updateFunction(ct).ConfigureAwait(false);
                _lastUpdated = DateTime.UtcNow;
            }
            return Previous;
        }
        finally
        {
            _semaphore.Release();
        }
    }
}
