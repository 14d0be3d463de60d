#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Obrotec.CameraProto {
  #region Enums

  /// <summary>
  ///   A LED state describes what a Obrotec camera is supposed to do with
  ///   its LEDs.
  /// </summary>
  public enum LEDState {
    /// <summary>
    /// Passive is zero, so an unset LED state decodes as Passive.
    /// </summary>
    [pbr::OriginalName("Passive")] Passive = 0,
    [pbr::OriginalName("Active")] Active = 1,
    [pbr::OriginalName("Hello")] Hello = 2,
    [pbr::OriginalName("Error")] Error = 3,
    /// <summary>
    /// The name says unused, but it is still a valid wire value and must keep its number.
    /// </summary>
    [pbr::OriginalName("Unused")] Unused = 4,
  }

  /// <summary>
  ///   This defines the state of the camera in relation to ceiling and wall mounting.
  ///
  ///   Normal:      This is the default value which means the calculations done
  ///                  is done without any transformations on the camera framing.
  ///   UpsideDown:  Used when the camera is mounted in the ceiling. Difference to Normal
  ///                  is that horisontal and vertical calculations is inversed in the system
  ///                  calculations and on the endresult.
  ///   AUTO:        Normal or UpsideDown will be gained through a set of algorithms.
  /// </summary>
  public enum Direction {
    /// <summary>
    /// Normal is zero, so an unset mounting field means no transformation of the framing.
    /// </summary>
    [pbr::OriginalName("Normal")] Normal = 0,
    [pbr::OriginalName("UpsideDown")] UpsideDown = 1,
    /// <summary>
    /// Auto asks the device to decide between Normal and UpsideDown by itself.
    /// </summary>
    [pbr::OriginalName("Auto")] Auto = 2,
  }
  #endregion
}

#endregion Designer generated code
