using System.Collections.Generic;

namespace RalroTia.Telemetry;

/// <summary>
/// Snapshot of the device-specific fields that go on every telemetry row.
/// </summary>
internal record TelemetryDeviceInfo(
    string ConnectionType,
    string Model,
    string SerialNumber,
    string FirmwareVersion,
    string FramingMode,
    int ConnectedCameraCount,
    IReadOnlyList<string> ConnectedDeviceSerials);
