namespace Obrotec.Sdk.Models;

/// <summary>
/// Virtual camera type. The SDK will flag the right camera on your device to let you choose which camera you want to map actions to.
/// </summary>
public enum CameraType
{
  /// <summary>
  /// The primary camera is the camera that is connected to the display, or the one at the top of the preview chain.
  /// </summary>
  Primary,
  /// <summary>
  /// A secondary camera is a camera that is not connected directly to the display, and is further down the view stack.
  /// </summary>
  Secondary,
  /// <summary>
  /// The camera type is unknown.
  /// </summary>
  Unknown
}
