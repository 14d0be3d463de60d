/*
 * Runs an action at most once per IP address and message ID until that pair is removed or cleared;
 * TryAdd checks and marks in one atomic step, even across threads.
 */
using System.Collections.Concurrent;
using System.Net;

namespace Obrotec.Device.Discovery.IP;

internal sealed class RunOnceFilter
{
    private readonly ConcurrentDictionary<string, byte> _ignoreList = new();

    public void RunOnceThenIgnore(Action action, IPAddress ip, string messageId)
    {
        if (_ignoreList.TryAdd($"{ip}_{messageId}", 0))
        {
            action();
        }
    }

    public void RemoveFromIgnoreList(IPAddress ip, string messageId)
    {
        _ignoreList.TryRemove($"{ip}_{messageId}", out byte _);
    }

    public void Clear()
    {
        _ignoreList.Clear();
    }
}
