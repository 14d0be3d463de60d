using System;
using System.Threading;
using System.Threading.Tasks;
using Obrotec.Device.Client.Grpc;
using Obrotec.Sdk.Models;

namespace Obrotec.Sdk;

/// <summary>
/// An IP-connected device. Besides the shared device operations it exposes raw extension unit
/// access over the gRPC client.
/// </summary>
public interface IIpDevice : IDevice
{
  /// <summary>
  /// Gets the grpc client for the device.
  /// </summary>
  public ICameraGrpcClient Client { get; }

  /// <summary>
  /// The ip address of the device.
  /// </summary>
  System.Net.IPAddress IpAddress { get; }

  /// <summary>
  /// Gets an Extended Unit with a given id and control.
  /// </summary>
  /// <param name="id">The identifier for the Extended unit</param>
  /// <param name="control">The control field for the Extended unit</param>
  /// <param name="ct">A CancellationToken</param>
  public Task<Result<byte[]>> GetXu(Guid id, uint control, CancellationToken ct = default);

  /// <summary>
  /// Sets an Extended Unit with a given id and control.
  /// </summary>
  /// <param name="id">The identifier for the Extended unit</param>
  /// <param name="control">The control field for the Extended unit</param>
  /// <param name="payload">The payload field for the Extended unit</param>
  /// <param name="ct">A CancellationToken</param>
  public Task<Result> SetXu(Guid id, uint control, byte[] payload, CancellationToken ct = default);
}
