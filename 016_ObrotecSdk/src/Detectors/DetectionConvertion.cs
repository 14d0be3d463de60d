namespace Obrotec.Sdk.Detectors;

/// <summary>
///     Enum of valid detection convertions.
/// </summary>
public enum DetectionConvertion
{
    /// <summary>
    ///     Relative convertion. All <see cref="Bbox" />es are relative to the image size.
    /// </summary>
    Relative,

    /// <summary>
    ///     Framing convertion. All <see cref="Bbox" />es are relative to the Zoom Center Mode (framing) of the camera.
    ///     Box is hidden when outside framing area.
    /// </summary>
    Framing
}
