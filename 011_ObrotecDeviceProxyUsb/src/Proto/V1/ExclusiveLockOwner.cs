using Google.Protobuf.Reflection;

namespace Obrotec.Device.Proxy.Usb.Proto.V1;

/// <summary>
/// Values are numbered as on the wire; changing a number breaks compatibility with existing
/// clients.
/// </summary>
public enum ExclusiveLockOwner
{
    /// <summary>No lock is held.</summary>
    [global::Google.Protobuf.Reflection.OriginalName("NONE")] None = 0,
    /// <summary>Lock is currently held by the caller.</summary>
    [global::Google.Protobuf.Reflection.OriginalName("CALLER")] Caller = 1,
    /// <summary>Lock is currently held by someone else than the caller.</summary>
    [global::Google.Protobuf.Reflection.OriginalName("OTHER")] Other = 2,
}
