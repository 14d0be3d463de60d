using System;
using System.Threading;
using Obrotec.Device.Model.Models;

namespace Obrotec.Device.Model
{
    /// <summary>
    /// Implementation of exclusive resource locking in the SDK.
    /// </summary>
    public interface IExclusiveLock
    {
        /// <summary>
        /// Get a lock for a given resource. The lock must be acquired with Lock.Wait before using the resource.
        /// The lock must be released with Lock.Release before other callers can use the resource.
        /// </summary>
        /// <param name="sessionId">Caller session id.</param>
        /// <param name="resourceId">String key identifying the resource to get a lock for.</param>
        /// <returns>The lock to synchronize usage of the resource.</returns>
        /// <exception cref="ArgumentException">If invalid resource identifier (null or empty)</exception>
        SemaphoreSlim GetLock(Guid sessionId, string resourceId);

        /// <summary>
        /// Get the current exclusive lock status for a given resource.<para></para>
        /// Each session has a unique random GUID identifier to distinguish between sessions.
        /// </summary>
        /// <param name="sessionId">Caller session GUID.</param>
        /// <param name="resourceId">String key identifying the resource lock status.</param>
        /// <returns>The expiry time in UTC and whether the lock is held by the caller or not.</returns>
        /// <exception cref="ArgumentException">If invalid resource identifier (null or empty).</exception>
        ExclusiveLockStatus GetStatus(Guid sessionId, string resourceId);

        /// <summary>
        /// Get an exclusive lock for a given resource. The lock must be acquired with Lock.Wait before using the resource.
        /// The lock must be released with Lock.Release before other callers can use the resource, or with ReleaseExclusive which also releases its exclusivity.
        /// </summary>
        /// <param name="sessionId">Caller session GUID.</param>
        /// <param name="resourceId">String key identifying the resource to get an exclusive lock for.</param>
        /// <param name="exclusiveFor">Ask for the exclusive lock to be held for this length of time, starting from request time at client side.</param>
        /// <param name="reason">Reason for taking resource exclusivity. This is surfaced to device session errors when the resource is busy.</param>
        /// <returns>The lock to synchronize usage of the resource.</returns>
        /// <exception cref="ArgumentException">If invalid resource identifier (null or empty) or exclusive time (must be in the future).</exception>
        SemaphoreSlim TakeExclusive(Guid sessionId, string resourceId, TimeSpan exclusiveFor, string reason);

        /// <summary>
        /// Release an exclusive resource lock previously acquired by this same session via GetExclusiveLock.
        /// <para>Non-exclusive locks are released with the returned lock's Release method.</para>
        /// </summary>
        /// <param name="sessionId">Caller session GUID.</param>
        /// <param name="resourceId">String key identifying the resource to release.</param>
        /// <exception cref="ArgumentException">If invalid resource identifier (null or empty).</exception>
        /// <exception cref="Obrotec.Device.Model.Exceptions.ExclusiveLockException">If the lock is not currently an exclusive lock, is not held by the given session, or has expired.</exception>
        void ReleaseExclusive(Guid sessionId, string resourceId);
    }
}
