/*
 * Declares the protobuf enum types carried in the camera's gRPC messages. Each member is tagged
 * with OriginalName, so Google.Protobuf reflection and JSON formatting can map between wire names
 * and numbers. In proto3, an enum field that was never set reads as its zero member, so that
 * member acts as each type's default.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Obrotec.CameraProto {

  #region Enums
  /// <summary>
  /// An unset Slot field reads as A, not UnknownSlot, because UnknownSlot has number 3 rather than
  /// 0.
  /// </summary>
  public enum Slot {
    [pbr::OriginalName("A")] A = 0,
    [pbr::OriginalName("B")] B = 1,
    [pbr::OriginalName("C")] C = 2,
    [pbr::OriginalName("UnknownSlot")] UnknownSlot = 3,
  }

  public enum OverlayFeature {
    [pbr::OriginalName("UnknownOverlayFeature")] UnknownOverlayFeature = 0,
    [pbr::OriginalName("AngleGrid")] AngleGrid = 1,
    [pbr::OriginalName("DoA")] DoA = 2,
  }

  public enum OverlayState {
    [pbr::OriginalName("UnknownOverlayState")] UnknownOverlayState = 0,
    [pbr::OriginalName("Disabled")] Disabled = 1,
    [pbr::OriginalName("Enabled")] Enabled = 2,
  }

  /// <summary>
  /// Zero is Start, so a message whose Mode was never set reads as Start.
  /// </summary>
  public enum Mode {
    [pbr::OriginalName("Start")] Start = 0,
    [pbr::OriginalName("Stop")] Stop = 1,
  }

  public enum PerspectiveCorrectionType {
    [pbr::OriginalName("UnknownPerspectiveCorrectionType")] UnknownPerspectiveCorrectionType = 0,
    [pbr::OriginalName("NoCorrection")] NoCorrection = 1,
    /// <summary>
    /// Only C# code that names this member gets a warning. The value 2 still parses to it.
    /// </summary>
    [pbr::OriginalName("AutoTiltCorrection")] [global::System.ObsoleteAttribute()] AutoTiltCorrection = 2,
    [pbr::OriginalName("AutoFramingCorrection")] AutoFramingCorrection = 3,
    [pbr::OriginalName("AutoTiltAndFramingCorrection")] AutoTiltAndFramingCorrection = 4,
  }

  public enum SettingType {
    [pbr::OriginalName("UnknownSettingType")] UnknownSettingType = 0,
    [pbr::OriginalName("PersistentPtz")] PersistentPtz = 1,
    [pbr::OriginalName("ImageAdjustments")] ImageAdjustments = 2,
    // Names the SDK uses for the values above; not in the descriptor, so never preferred on output.
    [pbr::OriginalName("Ptz", PreferredAlias = false)] Ptz = 1,
    [pbr::OriginalName("Imgsettings", PreferredAlias = false)] Imgsettings = 2,
  }

  public enum SettingCtrl {
    [pbr::OriginalName("UnknownSettingCtrl")] UnknownSettingCtrl = 0,
    [pbr::OriginalName("Set")] Set = 1,
    [pbr::OriginalName("Clear")] Clear = 2,
    [pbr::OriginalName("Restore")] Restore = 3,
  }

  public enum StatusCode {
    [pbr::OriginalName("Unknown")] Unknown = 0,
    [pbr::OriginalName("Ok")] Ok = 1,
    [pbr::OriginalName("Failed")] Failed = 2,
  }

  /// <summary>
  /// The C# names drop the MEET_CONTROL_ prefix, while OriginalName keeps the full wire name used
  /// in text and JSON.
  /// </summary>
  public enum MeetControl {
    [pbr::OriginalName("MEET_CONTROL_UNKNOWN")] Unknown = 0,
    [pbr::OriginalName("MEET_CONTROL_FRAME_STRATEGY")] FrameStrategy = 1,
    [pbr::OriginalName("MEET_CONTROL_REFRAME")] Reframe = 2,
    [pbr::OriginalName("MEET_CONTROL_OCCUPANCY_COUNTING_TOGGLE")] OccupancyCountingToggle = 3,
    [pbr::OriginalName("MEET_CONTROL_OCCUPANCY_COUNTING_READ")] OccupancyCountingRead = 4,
    [pbr::OriginalName("MEET_CONTROL_STATUS_INFO")] StatusInfo = 5,
    [pbr::OriginalName("MEET_CONTROL_STATUS_RESET")] StatusReset = 6,
    [pbr::OriginalName("MEET_CONTROL_PRESETS")] Presets = 7,
    [pbr::OriginalName("MEET_CONTROL_PAN_TILT_ABSOLUTE")] PanTiltAbsolute = 8,
    [pbr::OriginalName("MEET_CONTROL_PAN_TILT_RELATIVE")] PanTiltRelative = 9,
  }

  /// <summary>
  /// Zero is Main, so an unset VideoType reads as Main.
  /// </summary>
  public enum VideoType {
    [pbr::OriginalName("Main")] Main = 0,
    [pbr::OriginalName("Preview")] Preview = 1,
    [pbr::OriginalName("Mainview")] Mainview = 2,
  }

  /// <summary>
  /// Zero is Normalboot, so a message with this field unset reads as a normal boot.
  /// </summary>
  public enum TestCommand {
    [pbr::OriginalName("Normalboot")] Normalboot = 0,
    [pbr::OriginalName("FastbootOnce")] FastbootOnce = 1,
    [pbr::OriginalName("Fastboot")] Fastboot = 2,
  }

  /// <summary>
  /// Undefined is zero, so a request that never sets the format reads as Undefined rather than
  /// Md5Sum.
  /// </summary>
  public enum VerificationFormat {
    [pbr::OriginalName("Undefined")] Undefined = 0,
    [pbr::OriginalName("Md5Sum")] Md5Sum = 1,
  }

  public enum VersionState {
    [pbr::OriginalName("UnknownVersionState")] UnknownVersionState = 0,
    [pbr::OriginalName("Verified")] Verified = 1,
    [pbr::OriginalName("Unverified")] Unverified = 2,
    [pbr::OriginalName("Recovery")] Recovery = 3,
  }

  #endregion

}

#endregion Designer generated code
