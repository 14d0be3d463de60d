#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Obrotec.CameraProto {
  #region Enums
  /// <summary>
  ///   Status of capability of a connected camera to be director for a camera system
  ///
  ///   Primary         Camera set as primary
  ///   Secondary       Camera set as secondary
  ///   NotConnected    Not Connected   
  /// </summary>
  public enum DirectorStatus {
    /// <summary>
    /// Primary is zero, so a reply with this field missing reads as Primary, not as NotConnected.
    /// </summary>
    [pbr::OriginalName("Primary")] Primary = 0,
    [pbr::OriginalName("Secondary")] Secondary = 1,
    /// <summary>
    /// NotConnected is the value for a camera that is not linked into the system.
    /// </summary>
    [pbr::OriginalName("NotConnected")] NotConnected = 2,
  }

    #endregion

}

#endregion Designer generated code
