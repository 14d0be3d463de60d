/*
 * Converts USB client models to SDK models: stream statuses into a container, and product info
 * into a firmware state.
 */
using Obrotec.Device.Client.Usb.Models;
using Obrotec.Sdk.Models;

namespace Obrotec.Sdk.Extensions;

internal static class HLinkExtension
{
  public static StreamStatusContainer ToContract(this IReadOnlyList<Device.Client.Usb.Models.StreamStatus> statuses)
  {
    return new StreamStatusContainer(
      statuses.Select(s => new Models.StreamStatus(s.StreamName, s.Active, s.ResX, s.ResY)).ToList()
    );
  }

  static DeviceFirmwareState FirmwareStateStringToFirmwareState(string state)
  {
    // Compared case-insensitively; any unrecognized string gives Unknown.
    return state.ToLowerInvariant() switch
    {
      "verified" => DeviceFirmwareState.Verified,
      "unverified" => DeviceFirmwareState.Unverified,
      "recovery" => DeviceFirmwareState.Recovery,
      _ => DeviceFirmwareState.Unknown
    };
  }
  public static DeviceFirmwareState GetFirmwareState(this ProductInfo productInfo)
  {
    // Without BacFsbl data the state falls back to the State string, or to Unknown when that is
    // null too.
    if (productInfo.BacFsbl == null!)
    {
      return productInfo.State != null
        ? FirmwareStateStringToFirmwareState(productInfo.State)
        : DeviceFirmwareState.Unknown;
    }

    // A BootDecision of "C" gives Recovery; otherwise a BootDecision equal to RamBootSelector
    // gives Verified and any mismatch gives Unverified.
    return productInfo.BacFsbl.BootDecision switch
    {
      "C" => DeviceFirmwareState.Recovery,
      _ => productInfo.BacFsbl.BootDecision == productInfo.BacFsbl.RamBootSelector
        ? DeviceFirmwareState.Verified
        : DeviceFirmwareState.Unverified
    };
  }
}
