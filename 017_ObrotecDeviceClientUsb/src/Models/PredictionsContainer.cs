using MessagePack;

namespace Obrotec.Device.Client.Usb.Models;

/// <summary>Prediction stream for a single frame.</summary>
[MessagePackObject]
public record PredictionsContainer
{
   /// <summary>
   /// Timestamp in milliseconds from epoch for when this frame was captured
   /// </summary>
   /// <example>1641549560724</example>
   [Key("timestamp")]
   public double Timestamp { get; set; }

   /// <summary>
   /// Array of predictions for this frame. There is no guaranteed ordering.
   /// </summary>
   [Key("predictions")]
   public Prediction[] Predictions { get; set; }
   /// <summary>
   /// Frame counter sent alongside the timestamp. Defaults to zero when the message omits this key,
   /// so zero cannot be read as a real frame.
   /// </summary>
   [Key("frame_count")]
   public int FrameCount { get; set; }
}
