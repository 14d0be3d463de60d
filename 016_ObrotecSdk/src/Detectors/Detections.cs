namespace Obrotec.Sdk.Detectors;

/// <summary>
/// The detections of one frame: the device timestamp, what was detected, and the frame count.
/// </summary>
public record Detections(double Timestamp, Detection[] Predictions, int FrameCount);

/// <summary>
/// One detected object: its tracking id, label, confidence and box.
/// </summary>
public record Detection(uint Id, string Label, double Confidence, Bbox Bbox);

/// <summary>
/// A box as fractions of the image: its left, top, width and height.
/// </summary>
public record Bbox(double X, double Y, double Width, double Height);
