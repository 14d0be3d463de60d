using System.Threading;

namespace RalroTia.Utils;

/// <summary>
/// This class is used to wrap ReaderWriterLockSlim into a "using" statement
/// </summary>
public static class LockScope
{
    /// <summary>
    /// Dispose of the returned guard releases the lock; Dispose must run on the thread that took
    /// it, which ReaderWriterLockSlim requires.
    /// </summary>
    public static IDisposable EnterWrite(ReaderWriterLockSlim lockSlim)
    {
        lockSlim.EnterWriteLock();
        return new ScopeGuard(lockSlim.ExitWriteLock);
    }
    public static IDisposable EnterRead(ReaderWriterLockSlim lockSlim)
    {
        lockSlim.EnterReadLock();
        return new ScopeGuard(lockSlim.ExitReadLock);
    }
}

/// <summary>
/// Runs a action when we exit a using-scope. This class is intended to be used by the LockScope class
/// </summary>
public sealed class ScopeGuard : IDisposable
{
    private readonly Action _onDispose;
    private uint _isDisposed;

    public ScopeGuard(Action onDispose)
    {
        _onDispose = onDispose;
    }

    public void Dispose()
    {
        // Only the first Dispose runs the action, so a repeated Dispose cannot release the lock
        // twice.
        if(Interlocked.Exchange(ref _isDisposed, 1) != 0)
            return;

        _onDispose();
    }
}
