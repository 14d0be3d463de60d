namespace Obrotec.Sdk.Models;

/// <summary>
/// The device that was connected or disconnected.
/// </summary>
public class DeviceConnectionChangeEventArgs(IDevice device) : EventArgs
{
    public IDevice Device { get; } = device;
}
