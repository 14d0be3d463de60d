using MessagePack;

namespace Obrotec.Device.Client.Usb.Models;

/// <summary>A simple Pan-Tilt-Zoom vector</summary>
[MessagePackObject]
public record Ptz
{
   /// <summary>
   /// Pan in degrees. Clockwise is positive.
   /// Clockwise here refer to a camera model with the sensor looking away and the lens looking at the user.
   /// Hence the pan orientation will be mirrored for the user.
   /// </summary>
   [Key("pan")]
   public int Pan { get; set; }

   /// <summary>
   /// Tilt in degrees.
   /// </summary>
   [Key("tilt")]
   public int Tilt { get; set; }

   /// <summary>
   /// Zoom is an integer like pan and tilt; the unit is set by the camera, not by this record.
   /// </summary>
   [Key("zoom")]
   public int Zoom { get; set; }
}
