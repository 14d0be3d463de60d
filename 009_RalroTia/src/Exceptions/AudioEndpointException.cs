/*
 * Exception that names the failed task, optionally adding the error code in hex (255 gives 0xFF)
 * and the inner message.
 */
namespace RalroTia.Exceptions;

public class AudioEndpointException : Exception
{
    public AudioEndpointException(string taskName, int errorCode, Exception ex)
        : base($"{taskName} failed with code 0x{errorCode:X}. {ex.Message}", ex)
    {
    }

    public AudioEndpointException(string taskName, string message)
        : base($"{taskName} failed. {message}")
    {
    }
}
