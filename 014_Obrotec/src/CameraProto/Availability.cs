#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Obrotec.CameraProto {
  #region Enums
  /// <summary>
  ///   Availability of the service needed for the client (API user) to determine
  ///   how/if to implement failover procedures. Could also be used for debug
  ///   purposes.
  ///
  ///   In C++: used with enum_to_int(Availability::Operational) to convert to int,
  ///           and to use as variable. One can also not include 'using namespace
  ///           Obrotec::CameraProto' and explicitly use 'Availability::Operational'.
  /// </summary>
  public enum Availability {
    /// <summary>
    /// Operational is the normal state. READINESS<
    /// </summary>
    [pbr::OriginalName("Operational")] Operational = 0,
    /// <summary>
    /// Disconnected means that the camera is not able to communicate with an
    /// external host. The device is usually still operational with other
    /// interfaces such as USB.
    /// </summary>
    [pbr::OriginalName("Disconnected")] Disconnected = 1,
    /// <summary>
    /// Degraded means that the device has internal problems, and may produce
    /// output that does not conform to Obrotec specifications. The device still
    /// outputs images, but may have a green tint or other issues.
    /// </summary>
    [pbr::OriginalName("Degraded")] Degraded = 2,
  }

    #endregion

}

#endregion Designer generated code
