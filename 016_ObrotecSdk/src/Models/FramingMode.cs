namespace Obrotec.Sdk.Models;

/// <summary>
/// The member order sets the underlying integer values. Focus sits in the middle, so removing it
/// would shift SpeakerCentricDirector from 5 to 4.
/// </summary>
public enum FramingMode
{
  /// <summary>
  /// <para>
  /// Manual provides a 4K view from the 4K sensor.
  /// </para>
  /// No automatic features are enabled (tracking, auto framing, etc.).
  /// </summary>
  Manual,

  /// <summary>
  /// <para>
  /// Track a single person that entered the camera view first. 
  /// </para>
  /// Will revert back to the first person detected when the person has walked
  /// out frame, or when the user starts to speak again and we have a
  /// microphone connected to the camera. Supported cameras: Obrotec L1, Obrotec S1, Obrotec IQ, Obrotec One.
  /// </summary>
  GeniusFraming,

  /// <summary>
  /// <para>
  /// For medium sized rooms and collaborative meetings like impromptu meetings in meeting rooms, huddle spaces,
  /// and small-medium conference rooms. Finds the people in a room and divides the room
  /// into framing zones using detections. 
  /// </para>
  /// Supported cameras: Obrotec L1, Obrotec S1, Obrotec IQ, Obrotec One. 
  /// </summary>
  GalleryView,

  /// <summary>
  /// <para>
  /// For large conference rooms and presenter / large audience environments. Director Mode is an
  /// advanced room framing feature that offers automatic zooms and transitions between
  /// individuals and groups of people in the room. 
  /// </para>
  /// Supported cameras Obrotec L1, Obrotec S1 and Obrotec IQ. (SDK specifically: supported gateways - IQ, GO and Crew)
  /// </summary>
  Director,

  /// <summary>
  /// <para>
  /// Track humans in Director mode while excluding humans not in Framed Zone. 
  /// </para>
  /// Enabling a Framed Zone with a configuration will automatically switch from Director Mode to Focus Mode. 
  /// Disabling a configured Framed Zone will automatically switch back from Focus Mode to Director Mode.
  /// </summary>
  /// <remarks>Deprecated in favour of the Framing Zone Extension</remarks>
  [Obsolete("Use IsFramingZoneEnabled instead. Method will be removed in SDK version 3.", false)]
  Focus,

  /// <summary>
  /// <para>
  /// Track a single person with an audio microphone where the camera exhibits speaker-centric
  /// behaviour of switching to the person that last talked.
  /// </para>
  /// Supported cameras: Obrotec L1, Obrotec S1, Obrotec IQ, Obrotec One, Obrotec GO, Obrotec Crew. 
  /// </summary>
  SpeakerCentricDirector,
}

/// <summary>
/// The implicit values are 0 to 2. Keep them unchanged if these values are persisted or mapped
/// elsewhere.
/// </summary>
[Obsolete("Use DetectorMode instead. Enum will be removed in SDK version 3.", false)]
public enum PeopleCountMode
{
  Off,
  InMeeting,
  Continous
}
