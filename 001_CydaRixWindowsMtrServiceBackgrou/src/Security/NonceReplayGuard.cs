using System.Collections.Concurrent;

namespace CydaRix.WindowsMtrService.BackgroundWorker.Security;

/// <summary>
/// In-memory record of used handshake nonces. A key can be reserved once until its lifetime ends.
/// </summary>
public sealed class NonceReplayGuard
{
    private readonly ConcurrentDictionary<string, DateTimeOffset> _reserved = new(StringComparer.Ordinal);
    private readonly TimeProvider _clock;

    public NonceReplayGuard(TimeProvider? clock = null)
    {
        _clock = clock ?? TimeProvider.System;
    }

    /// <summary>
    /// Reserves <paramref name="key"/> for <paramref name="lifetime"/>; false when it is already
    /// reserved and not yet expired.
    /// </summary>
    public bool TryReserve(string key, TimeSpan lifetime)
    {
        var now = _clock.GetUtcNow();
        foreach (var entry in _reserved)
        {
            if (entry.Value <= now)
            {
                _reserved.TryRemove(entry);
            }
        }

        return _reserved.TryAdd(key, now + lifetime);
    }
}
