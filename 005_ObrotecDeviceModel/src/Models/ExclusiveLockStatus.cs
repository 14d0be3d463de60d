using System;

namespace Obrotec.Device.Model.Models
{
    /// <summary>Exclusive lock owner</summary>
    public enum ExclusiveLockOwner
    {
        /// <summary>No exclusive lock status</summary>
        None,

        /// <summary>The caller is the owner of the exclusive lock</summary>
        Caller,

        /// <summary>Another client is the owner of the exclusive lock</summary>
        Other
    }

    /// <summary>Device resource lock status</summary>
    /// <param name="ExpiryUtc">Exclusive loc expiry in UTC time.</param>
    /// <param name="Owner">Exclusive lock owner</param>
    /// <param name="Reason">Reason given to why this resource wa taken with exlusive rights.</param>
    public record ExclusiveLockStatus(DateTime ExpiryUtc, ExclusiveLockOwner Owner, string Reason);
}
