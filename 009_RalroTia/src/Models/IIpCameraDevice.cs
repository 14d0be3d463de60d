using System.Net;
using Obrotec.Sdk;

namespace RalroTia.Models;

/// <summary>An IP camera: its device and address (IPAddress.None for a placeholder not yet found).</summary>
public interface IIpCameraDevice
{
    string Id { get; }
    IDevice Device { get; }
    IPAddress IpAddress { get; }
}
