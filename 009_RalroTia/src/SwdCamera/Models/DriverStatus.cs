namespace RalroTia.SwdCamera.Models;

/// <summary>Status the IP camera driver returns (Win32 error codes); passed to it as uint in XU replies.</summary>
public enum DriverStatus : uint
{
    Success = 0,
    OK = Success,
    Error = 31,
    InvalidParameter = 87,
    NotImplemented = 120,
    Timeout = 258,
    Aborted = 995,
}
