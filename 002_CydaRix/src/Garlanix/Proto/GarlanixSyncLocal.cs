/*
 * Mirrors two protobuf enums in C#: the connection state of a Sync device and the state of its
 * firmware update. Each member carries an OriginalName attribute with its proto name, which
 * Google.Protobuf uses when formatting or parsing enums by name, for example in JSON. Unknown is
 * zero in both enums, matching the proto3 default that an unset enum field reads as.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Google.Protobuf;

namespace Garlanix.Proto;

/// <summary>
/// Values fall into two bands, 10 to 16 and 20 to 23, so compare by member rather than by numeric
/// range or position.
/// </summary>
public enum SyncConnectionState
{
    [Google.Protobuf.Reflection.OriginalName("SYNC_CONNECTION_STATE_UNKNOWN")] Unknown = 0,
    [Google.Protobuf.Reflection.OriginalName("SYNC_CONNECTION_STATE_OFFLINE")] Offline = 10,
    [Google.Protobuf.Reflection.OriginalName("SYNC_CONNECTION_STATE_ONLINE")] Online = 11,
    [Google.Protobuf.Reflection.OriginalName("SYNC_CONNECTION_STATE_FORGOTTEN")] Forgotten = 12,
    [Google.Protobuf.Reflection.OriginalName("SYNC_CONNECTION_STATE_IN_USE")] InUse = 13,
    [Google.Protobuf.Reflection.OriginalName("SYNC_CONNECTION_STATE_AUDIO_ONLY")] AudioOnly = 14,
    [Google.Protobuf.Reflection.OriginalName("SYNC_CONNECTION_STATE_VIDEO_ONLY")] VideoOnly = 15,
    [Google.Protobuf.Reflection.OriginalName("SYNC_CONNECTION_STATE_AVAILABLE")] Available = 16,
    [Google.Protobuf.Reflection.OriginalName("SYNC_CONNECTION_STATE_ENUMERATING")] Enumerating = 20,
    [Google.Protobuf.Reflection.OriginalName("SYNC_CONNECTION_STATE_HOST_VIA_CONSENT")] HostViaConsent = 21,
    [Google.Protobuf.Reflection.OriginalName("SYNC_CONNECTION_STATE_GUEST_VIA_CONSENT")] GuestViaConsent = 22,
    [Google.Protobuf.Reflection.OriginalName("SYNC_CONNECTION_STATE_STREAMING")] Streaming = 23,
}

/// <summary>
/// Numbering jumps from Available at 11 to Starting at 13, so casting 12 gives a value with no
/// named member; Enum.IsDefined tells the two apart.
/// </summary>
public enum SyncUpdateState
{
    [Google.Protobuf.Reflection.OriginalName("SYNC_UPDATE_STATE_UNKNOWN")] Unknown = 0,
    [Google.Protobuf.Reflection.OriginalName("SYNC_UPDATE_STATE_CURRENT")] Current = 10,
    [Google.Protobuf.Reflection.OriginalName("SYNC_UPDATE_STATE_AVAILABLE")] Available = 11,
    [Google.Protobuf.Reflection.OriginalName("SYNC_UPDATE_STATE_STARTING")] Starting = 13,
    [Google.Protobuf.Reflection.OriginalName("SYNC_UPDATE_STATE_DOWNLOADING")] Downloading = 14,
    [Google.Protobuf.Reflection.OriginalName("SYNC_UPDATE_STATE_READY")] Ready = 15,
    [Google.Protobuf.Reflection.OriginalName("SYNC_UPDATE_STATE_UPDATING")] Updating = 16,
    [Google.Protobuf.Reflection.OriginalName("SYNC_UPDATE_STATE_SCHEDULED")] Scheduled = 17,
    [Google.Protobuf.Reflection.OriginalName("SYNC_UPDATE_STATE_ERROR")] Error = 18,
    /// <summary>
    /// Kept as a code separate from Error, so a failed update check can be told apart from a failed
    /// update.
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("SYNC_UPDATE_STATE_CHECK_UPDATE_ERROR")] CheckUpdateError = 19,
}
