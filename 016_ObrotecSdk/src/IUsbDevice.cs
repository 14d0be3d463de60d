using Obrotec.Device.Client.Usb;
using Obrotec.Sdk.Models;

namespace Obrotec.Sdk;

/// <summary>
/// Model for a usb connected device
/// </summary>
public interface IUsbDevice : IDevice
{
  /// <summary>
  /// Gets the usb client for the device.
  /// </summary>
  public ICameraUsbClient Client { get; }

  /// <summary>
  /// Hex-number as decimal for vendor id. Hex format should be 4816
  /// </summary>
  ushort VendorId { get; }

  /// <summary>
  /// Hex-number as decimal for product id. Hex format should be 0001
  /// </summary>
  ushort ProductId { get; }

  /// <summary>
  /// Claim an exclusive lock to the device. If the lock was obtained before calling this, it will be overwritten.
  /// </summary>
  /// <param name="timeout">Time until the lock is forcefully released again by the device. Adding this is good practice to avoid deadlocking a device.</param>
  /// <param name="reason">An optional log message to indicate why the lock was taken. This is not verified in any way.</param>
  /// <param name="ct">Cancellation token.</param>
  Task<Result> TakeExclusiveLock(int timeout, string reason, CancellationToken ct);

  /// <summary>
  /// Release the exclusive lock again on the device. If a lock have not been taken prior, it will return success and not do more.
  /// </summary>
  /// <param name="ct">Cancellation token.</param>
  Task<Result> ReleaseExclusiveLock(CancellationToken ct);
}
