#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Obrotec.CameraProto {

  #region Enums
  /// <summary>
  ///   This is a list of the logfiles that can be fetched with GetLogFiles rpc.
  /// </summary>
  public enum LogFiles {
    /// <summary>
    /// These numbers are sent on the wire. Reordering or renumbering them would make older devices
    /// return a different log file.
    /// </summary>
    [pbr::OriginalName("App")] App = 0,
    [pbr::OriginalName("Myriad")] Myriad = 1,
    [pbr::OriginalName("Dmesg")] Dmesg = 2,
    [pbr::OriginalName("Memory")] Memory = 3,
    /// <summary>
    /// Appended last, so a device that does not know it may report it as an unrecognized value.
    /// </summary>
    [pbr::OriginalName("AmbaMemory")] AmbaMemory = 4,
  }

    #endregion

}

#endregion Designer generated code
