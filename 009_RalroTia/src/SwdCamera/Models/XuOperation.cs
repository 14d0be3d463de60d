namespace RalroTia.SwdCamera.Models;

/// <summary>
/// Operation used to get or set an XU value on the camera.
/// </summary>
public enum XuOperation : uint
{
    /// <summary>
    /// "Get"
    /// </summary>
    Get = 1,

    /// <summary>
    /// "Set"
    /// </summary>
    Set = 2,
}
