#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Obrotec.CameraProto {
  #region Enums
  /// <summary>
  ///   This is a list of enums the server can use to identify specific camera features. The list
  ///   is split in two parts which are "Runtime features" and "Capability features".
  ///
  /// -- "Runtime features" --
  ///
  ///   "Runtime features" points out all features which can be turned on or off (enabled/disabled)
  ///   with the current setup of the camera. Which means if the feature is in the list, it can be
  ///   activated without performing needing further modifications to the camera.
  ///
  /// -- "Capability features" --
  ///
  ///   "Capability features" points out all features which require specific modifications applied
  ///   to the camera before the feature could be activated. It may also require one or more certificates
  ///   in order to activate the feature.
  ///
  ///   A typical example of this are the feature "peoplecount", which is a "Capability features". These
  ///   features can sometimes be applied directly thought a setting as a firmware activation, or
  ///   often a new myriad firmware has to be uploaded to the camera and require a certificate to be
  ///   activated.
  ///
  ///   Note! In later versions it is planned to divide these features into several lists, who
  ///   will contain specific requirements.
  /// </summary>
  public enum Feature {
    /// <summary>
    /// Experimental feature.
    ///
    /// NOT FULLY IMPLEMENTED AND MAY NOT WORK. This demonstrates how features
    /// could require special Myriad firmware or options in the future.
    /// </summary>
    [pbr::OriginalName("FaceBasedExposure")] FaceBasedExposure = 0,
    /// <summary>
    /// Runtime feature.
    ///
    /// This feature allows for the automatic zoom of CUVC cameras. It
    /// will automatically zoom into the subject either using audio
    /// stream, or using head detector head positioning.
    /// </summary>
    [pbr::OriginalName("Autozoom")] Autozoom = 1,
    /// <summary>
    /// Runtime feature.
    ///
    /// Head and Eye detector that is being used in Autozoom, BWC and WB to compute the framing.
    /// It is on always in FlexStream without ability to be turned off.
    /// </summary>
    [pbr::OriginalName("Detector")] Detector = 2,
    /// <summary>
    /// Experimental feature.
    ///
    /// Speaker framing is an experimental alternative to autozoom, where
    /// camera will zoom into the person who is speaking, despite the person
    /// being still.
    /// </summary>
    [pbr::OriginalName("SpeakerFraming")] SpeakerFraming = 3,
    /// <summary>
    /// Capability feature.
    ///
    /// [NYI in falcon] This feature allows for the automatic director functionality.
    /// It depends on a myriad firmware being loaded. The certificate
    /// requirements is: DIRECTOR
    /// </summary>
    [pbr::OriginalName("Director")] Director = 4,
    /// <summary>
    /// The feature manual framing mode allows applications to use GPIO or XU-command
    /// to switch framing modes. When enabled, a captured GPIO-configuration or XU-command
    /// will be executed to set specific framing mode. This was used prior to Obrotec Focus.
    ///
    /// (from hal-service)
    /// </summary>
    [pbr::OriginalName("ManualFraming")] ManualFraming = 5,
    /// <summary>
    /// Capability feature.
    ///
    /// The peoplecount feature is used to configure the camera to detect the amount of people
    /// in a room. It depends on a myriad firmware being loaded. The certificate requirements
    /// is: PEOPLECOUNT
    /// </summary>
    [pbr::OriginalName("PeopleCount")] PeopleCount = 6,
    /// <summary>
    /// Capability feature.
    ///
    /// This feature is a variant of Peoplecount that always detects people even when no
    /// window has been opened. It depends on a myriad firmware being loaded.
    ///
    /// The certificate requirements is: PEOPLECOUNT_AO
    /// </summary>
    [pbr::OriginalName("PeopleCountAlwaysOn")] PeopleCountAlwaysOn = 7,
    /// <summary>
    /// Capability feature.
    ///
    /// Row Up is to be merged into Falcon CUVC. This depends on a myriad
    /// firmware being loaded.
    ///
    /// The certificate requirement is: RowUp
    /// </summary>
    [pbr::OriginalName("GalleryView")] GalleryView = 8,
    /// <summary>
    /// This is not a specific feature, it is a placeholder that can be returned if a
    /// feature request is unknown or that there are no features found to report.
    /// </summary>
    [pbr::OriginalName("None")] None = 9,
    /// <summary>
    /// Value 10 has no description in its schema; clients should compare it by name or number only.
    /// </summary>
    [pbr::OriginalName("FocusMode")] FocusMode = 10,
    /// <summary>
    /// Capability feature.
    ///
    /// This feature allows an application to control (ie. enable/disable)
    /// perspective correction on the camera. Perspective correction is
    /// also known as "wall-lock" or "wall-stick".
    ///
    /// Perspective correction is a new signal processing step added between
    /// Dewarp and other frame manipulation techniques (ie. rotate, crop,
    /// mirror.. etc) as depicted in the diagram below:
    ///
    ///                             Remove
    ///                               |
    ///  Fisheye --> Dewarp --> Perspective Correction -->... (etc)
    ///
    ///  The applcation interested in controlling perspective correction
    /// (ie. enable or disable perspective correction) could do so by
    /// first going to the /features/getDeviceFeatures endpoint, then
    /// parsing/inspecting the json response for the existence of the
    /// string "PerspectiveCorrection" inside the array element with key
    /// "features"
    /// </summary>
    [pbr::OriginalName("PerspectiveCorrection")] PerspectiveCorrection = 11,
    /// <summary>
    /// Capability feature.
    ///
    /// This feature is much similar to 'PerspectiveCorrection'.
    /// </summary>
    [pbr::OriginalName("MulticamSystem")] MulticamSystem = 12,
    /// <summary>
    /// Like FocusMode, value 13 comes with no description. New values must be appended, because the
    /// numbers are the wire format.
    /// </summary>
    [pbr::OriginalName("FaceStream")] FaceStream = 13,
    // Names the SDK uses for the values above; not in the descriptor, so never preferred on output.
    [pbr::OriginalName("Fbe", PreferredAlias = false)] Fbe = 0,
    [pbr::OriginalName("FaceAutoExposure", PreferredAlias = false)] FaceAutoExposure = 0,
    [pbr::OriginalName("Manual", PreferredAlias = false)] Manual = 5,
    [pbr::OriginalName("Perspective", PreferredAlias = false)] Perspective = 11,
    [pbr::OriginalName("MultiCamera", PreferredAlias = false)] MultiCamera = 12,
    [pbr::OriginalName("FaceDataMetaStream", PreferredAlias = false)] FaceDataMetaStream = 13,
    // Features the SDK uses that the descriptor does not define, on numbers the descriptor does not use.
    [pbr::OriginalName("MtrIntelligentCamera")] MtrIntelligentCamera = 14,
    [pbr::OriginalName("PersonRequired")] PersonRequired = 15,
    [pbr::OriginalName("FramingZoneDetector")] FramingZoneDetector = 16,
    [pbr::OriginalName("FramingZoneToggle")] FramingZoneToggle = 17,
    [pbr::OriginalName("SegmentedDirector")] SegmentedDirector = 18,
  }

  /// <summary>
  ///   This is a list of IP assignment policies
  ///
  ///   IDHCP states use of DHCP in order to negotiate for IP-address.
  ///   ISTATIC is used for setting the IP address manually
  ///
  ///   Setting the IPAssignmentPolicys to STATIC and not providing values for StaticIP, StaticGateway and StaticNetMask is the same as setting the policy to UNCHANGED
  ///   For each of the StaticIP, StaticGateway and StaticNetMask values, a value string containing "" tells app to not apply that parameter
  /// </summary>
  public enum IPAssignmentPolicy {
    /// <summary>
    /// Zero is the protobuf default, so a request that never sets the policy leaves the IP
    /// assignment unchanged.
    /// </summary>
    [pbr::OriginalName("UNCHANGED")] Unchanged = 0,
    /// <summary>
    /// DHCP has the device negotiate its address.
    /// </summary>
    [pbr::OriginalName("DHCP")] Dhcp = 1,
    /// <summary>
    /// STATIC uses the supplied address values. If all of them are left out, the result is the same
    /// as UNCHANGED.
    /// </summary>
    [pbr::OriginalName("STATIC")] Static = 2,
  }

    #endregion

}

#endregion Designer generated code
