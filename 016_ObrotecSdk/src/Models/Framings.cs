using Obrotec.Device.Client.Usb.Models;

namespace Obrotec.Sdk.Models;

/// <summary>
/// The framing boxes the camera chose, as fractions of the image, and when.
/// </summary>
public record Framings(FramingBbox[] Bboxes, DateTime Timestamp);
