using System;
using System.Threading;

namespace Obrotec.Device.Model.Models
{
    /// <summary>Resource lock information</summary>
    internal class ExclusiveLockInfo
    {
        /// <summary>Constructor.</summary>
        /// <param name="semaphore">Internal semaphore reference providing the resource lock.</param>
        /// <param name="sessionId">Client session id with an exclusive access to the resource. (see <see cref="SdkSession"/>)</param>
        /// <param name="exclusiveExpiry">Exclusive access expiry in UTC.</param>
        /// <param name="reason">Exclusive access reason.</param>
        public ExclusiveLockInfo(SemaphoreSlim semaphore, Guid sessionId, DateTime exclusiveExpiry, string reason)
        {
            // The semaphore stays the same for the life of the entry; ExclusiveLock hands this one
            // instance to every session.
            Semaphore = semaphore;
            SessionId = sessionId;
            // A value of DateTime.MinValue marks a non-exclusive or released entry, because any
            // current time is later.
            ExpiryUtc = exclusiveExpiry;
            Reason = reason;
        }

        /// <summary>Internal semaphore reference providing the resource lock.</summary>
        internal SemaphoreSlim Semaphore { get; init; }

        /// <summary>Client session id with an exclusive access to the resource. (see <see cref="SdkSession"/>)</summary>
        internal Guid SessionId { get; set; }

        /// <summary>Exclusive access expiry in UTC.</summary>
        internal DateTime ExpiryUtc { get; set; }

        /// <summary>Exclusive access reason.</summary>
        internal string Reason { get; set; }
    }
}
