using System;
using System.Collections.Generic;
using System.Threading;
using Obrotec.Device.Model.Exceptions;
using Obrotec.Device.Model.Models;
using Obrotec.Logging;
using Microsoft.Extensions.Logging;

namespace Obrotec.Device.Model
{
    /// <summary>
    /// Implementation of exclusive resource locking in the SDK.
    /// </summary>
    public class ExclusiveLock : IExclusiveLock
    {
        /// <summary>
        /// Longest time an exclusive lock may be requested ahead of now.
        /// </summary>
        readonly TimeSpan _maxLockTime;
        readonly object _lockObj = new();
        /// <summary>
        /// Entries are never removed, so each resource keeps the same semaphore for the lifetime of
        /// this instance.
        /// </summary>
        readonly Dictionary<string, ExclusiveLockInfo> _resourceLocks = [];
        /// <summary>
        /// A session with this ID can take over or release any unexpired exclusive lock; when it is
        /// null, no Guid compares equal to it.
        /// </summary>
        readonly Guid? _bypassSessionId;

        /// <summary>
        /// The limit is given in milliseconds.
        /// </summary>
        public ExclusiveLock(double maxExclusiveLockTime, Guid? bypassExclusiveLock = default)
        {
            _maxLockTime = TimeSpan.FromMilliseconds(maxExclusiveLockTime);
            _bypassSessionId = bypassExclusiveLock;
        }

        /// <summary>
        /// Get a lock for a given resource. The lock must be acquired with Lock.Wait before using the resource.
        /// The lock must be released with Lock.Release before other callers can use the resource.
        /// </summary>
        /// <param name="sessionId">Caller session id.</param>
        /// <param name="resourceId">String key identifying the resource to get a lock for.</param>
        /// <returns>The lock to synchronize usage of the resource.</returns>
        /// <exception cref="ArgumentException">If invalid resource identifier (null or empty)</exception>
        public SemaphoreSlim GetLock(Guid sessionId, string resourceId) => GetLockInternal(sessionId, resourceId, null);

        /// <inheritdoc />
        public ExclusiveLockStatus GetStatus(Guid sessionId, string resourceId)
        {
            // Reads the dictionary under _lockObj. An expired or non-exclusive entry
            // (ExpiryUtc is MinValue) reports Owner None.
            lock (_lockObj)
            {
                if (_resourceLocks.TryGetValue(resourceId, out var lockInfo) && lockInfo.ExpiryUtc > DateTime.UtcNow)
                {
                    return new ExclusiveLockStatus(lockInfo.ExpiryUtc, lockInfo.SessionId.Equals(sessionId) ? ExclusiveLockOwner.Caller : ExclusiveLockOwner.Other, lockInfo.Reason);
                }
                else
                {
                    return new ExclusiveLockStatus(DateTime.MinValue, ExclusiveLockOwner.None, string.Empty);
                }
            }
        }

        /// <summary>
        /// Get an exclusive lock for a given resource. The lock must be acquired with Lock.Wait before using the resource.
        /// The lock must be released with Lock.Release before other callers can use the resource.
        /// </summary>
        /// <param name="sessionId">Caller session id.</param>
        /// <param name="resourceId">String key identifying the resource to get an exclusive lock for.</param>
        /// <param name="exclusiveFor">Ask for the exclusive lock to be held for this length of time, starting from request time at client side.</param>
        /// <returns>The lock to synchronize usage of the resource.</returns>
        /// <exception cref="ArgumentException">If invalid resource identifier (null or empty) or exclusive time (must be in the future).</exception>
        public SemaphoreSlim TakeExclusive(Guid sessionId, string resourceId, TimeSpan exclusiveFor, string reason) => GetLockInternal(sessionId, resourceId, DateTime.UtcNow + exclusiveFor, reason);

        /// <summary>
        /// A null exclusiveUntil means a plain shared lock. That stores ExpiryUtc as MinValue, so
        /// it never blocks other sessions.
        /// </summary>
        SemaphoreSlim GetLockInternal(Guid sessionId, string resourceId, DateTime? exclusiveUntil, string? reason = null)
        {
            // The logger is created on each call.
            LogFactory.CreateLogger<ExclusiveLock>().LogTrace("GetLockInternal: {SessionId}, {ResourceId}, {ExclusiveUntil}, {Reason}", sessionId, resourceId, exclusiveUntil, reason);
            if (string.IsNullOrWhiteSpace(resourceId)) throw new ArgumentException("The resource ID must not be null or empty.", nameof(resourceId));
            if (exclusiveUntil.HasValue && exclusiveUntil != DateTime.MinValue)
            {
                // Kind is checked because comparing a local time with UtcNow would shift the
                // expiry by the UTC offset.
                if (exclusiveUntil.Value.Kind != DateTimeKind.Utc) throw new ArgumentException("The exclusive until time must be of UTC kind.", nameof(exclusiveUntil));
                // Rejects requests longer than the maximum. A time already in the past passes and
                // simply stores an expired lock.
                if (exclusiveUntil > DateTime.UtcNow.Add(_maxLockTime)) throw new ArgumentException($"The max resource lock time is {_maxLockTime}.");
            }

            lock (_lockObj)
            {
                if (!_resourceLocks.TryGetValue(resourceId, out ExclusiveLockInfo? lockInfo))
                {
                    _resourceLocks[resourceId] = new(new SemaphoreSlim(1, 1), sessionId, exclusiveUntil ?? DateTime.MinValue, reason ?? string.Empty);
                    return _resourceLocks[resourceId].Semaphore;
                }
                else
                {
                    // Once expired, any session takes the entry over; a plain GetLock resets the
                    // expiry to MinValue, which drops the exclusivity.
                    if (DateTime.UtcNow > lockInfo.ExpiryUtc)
                    {
                        lockInfo.SessionId = sessionId;
                        lockInfo.ExpiryUtc = exclusiveUntil ?? DateTime.MinValue;
                        lockInfo.Reason = reason ?? string.Empty;
                        return lockInfo.Semaphore;
                    }
                    else
                    {
                        // Only the owner or the bypass session may reach an unexpired entry. A
                        // plain GetLock from the owner keeps its current expiry because
                        // exclusiveUntil is null.
                        if (lockInfo.SessionId == sessionId || sessionId == _bypassSessionId)
                        {
                            if (exclusiveUntil.HasValue)
                            {
                                lockInfo.ExpiryUtc = exclusiveUntil.Value;
                            }
                            if (!string.IsNullOrEmpty(reason))
                            {
                                lockInfo.Reason = reason;
                            }
                            return lockInfo.Semaphore;
                        }
                        else
                        {
                            var suffix = string.IsNullOrEmpty(lockInfo.Reason) ? "" : " Reason: '" + lockInfo.Reason + "'.";
                            // The time is written with a literal Z; ExpiryUtc is UTC because of
                            // the Kind check.
                            throw new ExclusiveLockException($"Resource '{resourceId}' locked until {lockInfo.ExpiryUtc:yyyy-MM-ddTHH:mm:ssZ}." + suffix);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Release an exclusive resource lock previously acquired by this same session via GetExclusiveLock.
        /// <para>Non-exclusive locks are released with the returned lock's Release method.</para>
        /// </summary>
        /// <param name="sessionId">Caller session id.</param>
        /// <param name="resourceId">String key identifying the resource to release.</param>
        /// <exception cref="ArgumentException">If invalid resource identifier (null or empty).</exception>
        /// <exception cref="ExclusiveLockException">If the lock is not currently an exclusive lock, is not held by the given session, or has expired.</exception>
        public void ReleaseExclusive(Guid sessionId, string resourceId)
        {
            if (string.IsNullOrWhiteSpace(resourceId)) throw new ArgumentException("The resource ID must not be null or empty.", nameof(resourceId));

            lock (_lockObj)
            {
                if (!_resourceLocks.TryGetValue(resourceId, out ExclusiveLockInfo? lockInfo))
                {
                    throw new ExclusiveLockException("Lock not found. Invalid or unused resource ID '" + resourceId + "'.");
                }

                // This also covers entries that were never exclusive, because their expiry is
                // MinValue.
                if (DateTime.UtcNow > lockInfo.ExpiryUtc)
                {
                    throw new ExclusiveLockException("Lock already released or expired, resource ID '" + resourceId + "'.");
                }

                if (lockInfo.SessionId != sessionId && sessionId != _bypassSessionId)
                {
                    var suffix = string.IsNullOrEmpty(lockInfo.Reason) ? "" : " Reason: '" + lockInfo.Reason + "'.";
                    throw new ExclusiveLockException($"Resource '{resourceId}' locked until {lockInfo.ExpiryUtc:yyyy-MM-ddTHH:mm:ssZ}." + suffix);
                }

                // Releasing only clears exclusivity; the semaphore is not released here, and
                // callers still call Release themselves.
                lockInfo.ExpiryUtc = DateTime.MinValue;
            }
        }
    }
}
