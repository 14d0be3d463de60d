#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Obrotec.CameraProto {
  #region Enums
  /// <summary>
  ///   Identifier for director_setting type. The supported setting may limitted by specific device.
  ///
  ///   Unknown should not be used
  ///
  ///   CenterCamera settings are the default type on HC1
  /// </summary>
  public enum DirectorSettingType {
    /// <summary>
    /// Zero is the protobuf default, so an unset type reads as Unknown. This value is not meant to
    /// be sent.
    /// </summary>
    [pbr::OriginalName("UnknownDirectorSettingType")] UnknownDirectorSettingType = 0,
    /// <summary>
    /// CenterCamera is the setting type used when none is chosen on HC1 devices.
    /// </summary>
    [pbr::OriginalName("CenterCamera")] CenterCamera = 1,
  }

    #endregion

}

#endregion Designer generated code
