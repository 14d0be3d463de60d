/*
 * Immutable record that pairs a connection type and a device model with a firmware version and the
 * path of its firmware file.
 */
using System;
using Obrotec.Device.Model;

namespace Obrotec.Sdk.Models;

public record LocalFirmwareInfo(ConnectionType Connection, DeviceModel Model, FirmwareVersion FirmwareVersion, string FilePath) : IEquatable<LocalFirmwareInfo>
{
    public ConnectionType Connection { get; } = Connection;
    public DeviceModel Model { get; } = Model;
    public FirmwareVersion FirmwareVersion { get; } = FirmwareVersion;
    public string FilePath { get; } = FilePath;
}
