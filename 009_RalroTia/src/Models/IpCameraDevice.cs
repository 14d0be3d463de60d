using System;
using System.Net;
using RalroTia.VideoStreaming;
using Obrotec.Sdk;

namespace RalroTia.Models;

/// <summary>
/// A hdmi-network camera device.
/// </summary>
/// <param name="Device">The <see cref="IDevice"/> from bottom layer represents a camera, either a real or a simulated one.<br/>
/// Some Sdk class names, like CameraDevice does not mean what you think it does.
/// </param>
public record IpCameraDevice(
    IDevice Device,
    IPAddress IpAddress) : IIpCameraDevice
{
    /// <inheritdoc/>
    public string Id => this.Device.Id;

    /// <summary>
    /// Factory method converting a Device to IIpCameraDevice.
    /// </summary>
    /// <param name="device">An IDevice instance.</param>
    /// <exception cref="ArgumentException">If an unsupported Device is passed.</exception>
    public static IIpCameraDevice FromDevice(IDevice device)
        => device switch
        {
                IIpDevice ipDevice => new IpCameraDevice(ipDevice, ipDevice.IpAddress),
                IpDummyCamera ipDummyCamera => new IpCameraDevice(ipDummyCamera, IPAddress.None),
                _ => throw new ArgumentException("Device is not an IpDevice.", nameof(device))
            };
}
