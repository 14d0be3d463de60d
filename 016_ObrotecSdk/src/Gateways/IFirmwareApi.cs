/*
 * Refit generates the HTTP GET calls from these route attributes, and each result comes back
 * wrapped in an ApiResponse.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrotec.Sdk.Models;
using Refit;

namespace Obrotec.Sdk.Gateways;

/// <summary>
/// A Refit interface definition for the request towards the firmware api.
/// </summary>
public interface IFirmwareApi
{
  /// <summary>
  /// The channel and target values fill the route's path segments, and each queryParams entry
  /// becomes a query-string pair.
  /// </summary>
  [Get("/releases/{channel}/latest/{target}")]
  Task<ApiResponse<FirmwareInfoResponse>> GetLatestFirmware(FirmwareTarget target, FirmwareChannel channel, [Query] Dictionary<string, string> queryParams, CancellationToken ct);

  [Get("/fw/{channel}")]
  Task<ApiResponse<Dictionary<string, List<FirmwareInfoResponse>>>> GetFwListForAllDevices(FirmwareChannel channel, [Query] Dictionary<string, string> queryParams, CancellationToken ct);

  /// <summary>
  /// An overload that sends fwListLength in the query string instead of a dictionary of parameters.
  /// </summary>
  [Get("/fw/{channel}?fwListLength={fwListLength}")]
  Task<ApiResponse<Dictionary<string, List<FirmwareInfoResponse>>>> GetFwListForAllDevices(FirmwareChannel channel, [AliasAs("fwListLength")] int fwListLength, CancellationToken ct);
}
