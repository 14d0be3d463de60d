/*
 * Exception whose message appends a driver status and the last Win32 error, or a camera service
 * status, to the given text; a null message becomes empty.
 */
using RalroTia.CameraSvc;
using RalroTia.SwdCamera.Models;

namespace RalroTia.Exceptions;

internal class SoftCameraException : Exception
{
    public SoftCameraException(string message, DriverStatus status, int LastWin32Error)
        : base($"{message} Status: {status}. LastWin32Error: {LastWin32Error}")
    {
    }

    public SoftCameraException(string message, CameraSvcStatus status)
        : base($"{message} Status: {status}")
    {
    }

    public SoftCameraException(string message)
        : base(message ?? "")
    {
    }
}
