/*
 * Immutable record bundling connection type, device model and firmware version with a download
 * Uri.
 */
using Obrotec.Device.Model;

namespace Obrotec.Sdk.Models;

public record RemoteFirmwareInfo(ConnectionType Connection, DeviceModel Model, FirmwareVersion FirmwareVersion, Uri DownloadUrl);
