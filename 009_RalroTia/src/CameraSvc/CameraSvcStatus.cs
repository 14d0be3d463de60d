namespace RalroTia.CameraSvc;

/// <summary>Client-side failures of a camera service pipe call.</summary>
public enum CameraSvcStatus
{
    CLIENT_ERROR,
    CLIENT_JSON_ERROR,
    CLIENT_READ_ERROR,
}
