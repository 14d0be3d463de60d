namespace Obrotec.Sdk;

/// <summary>
/// A monitor of USB-connected devices.
/// </summary>
public interface IUsbDeviceMonitor : IDeviceMonitor
{
}
