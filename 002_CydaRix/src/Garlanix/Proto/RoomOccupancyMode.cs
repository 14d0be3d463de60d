#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Garlanix.Proto {

  #region Messages

  /// <summary>
  /// Values used when sending a RoomAgentSetStateRequest or receiving a RoomAgentSetStateResponse, to
  /// distinguish between when the Room Agent on the SMB is operating in disabled mode (ObrotecRoomAgent
  /// disabled), automatic mode (automatically started or stopped based on presence in room), or in meetings
  /// only mode (automatically started or stopped based on presence in a scheduled meeting in a calendar
  /// service).
  /// </summary>
  public enum RoomOccupancyMode {
    /// <summary>
    /// Occupancy check disabled. ObrotecRoomAgent disabled.
    /// </summary>
    [pbr::OriginalName("ROOM_OCCUPANCY_MODE_DISABLED")] Disabled = 0,
    /// <summary>
    /// ObrotecRoomAgent started. Occupancy check running. If room is occupied for a certain period, Agent state in absence of meeting becomes Online Idle. Meeting state in absence of meeting also becomes Online Idle.
    /// </summary>
    [pbr::OriginalName("ROOM_OCCUPANCY_MODE_ALWAYS_ON")] AlwaysOn = 1,
    /// <summary>
    /// ObrotecRoomAgent started. Occupancy check running, but face detection alone does not determine whether ObrotecRoomAgent state should transition into Online Idle. Occupancy mode = Calendar: Display service must be updated with meeting information for ObrotecRoomAgent state to transition into Online Idle.
    /// </summary>
    [pbr::OriginalName("ROOM_OCCUPANCY_MODE_MEETINGS_ONLY")] MeetingsOnly = 2,
  }

  #endregion

}

#endregion Designer generated code
