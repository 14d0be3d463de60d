/*
 * Builds the accessory list reply as UTF-8 JSON bytes. GetAccessories collects one AccessoryInfo
 * per device that the SDK lookup returns and wraps them in a Success response. A device whose
 * conversion throws is logged as a warning and left out, so the list may be shorter than the
 * device set, or even empty, while the return code still reads Success.
 */
using Obrotec.Sdk;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Accessories.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Extensions;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Accessories;

internal sealed class AccessoriesApi : IAccessoriesApi
{
	private readonly ILogger<AccessoriesApi> logger;
	private readonly ISdk _sdk;

	public AccessoriesApi(ILogger<AccessoriesApi> _logger, ISdk _sdk)
	{
		this.logger = _logger;
		this._sdk = _sdk;
	}

	public async Task<byte[]> GetAccessories(ClientContext context, CancellationToken ct)
	{
		logger?.LogTrace("Invoke: GetAccessories()");

		var accessories = await GetAccessoryInfoList(context, ct).ConfigureAwait(false);

		// Source and ReturnCode are fixed here, and the serializer takes its type metadata from
		// TsmsJsonContext through the JsonTypeInfo overload.
		return JsonSerializer.SerializeToUtf8Bytes(
			new GetAccessoriesResponse()
			{
				Source = "ObrotecHWPlugin",
				ReturnCode = ReturnCode.Success,
				Accessories = accessories
			},
			TsmsJsonContext.Default.GetAccessoriesResponse
		);
	}

	private async Task<List<AccessoryInfo>> GetAccessoryInfoList(ClientContext context, CancellationToken ct)
	{
		var devices = _sdk.GetTsmsDevices(logger, context, NotFoundBehavior.Ignore, "GetAccessories");

		var accessories = new List<AccessoryInfo>();

		foreach (var device in devices)
		{
			// A failure on one device is contained here, so the remaining devices are still
			// converted.
			try
			{
				accessories.Add(await device.ToAccessoryInfo(context, ct).ConfigureAwait(false));
			}
			catch (Exception exc)
			{
				logger?.LogWarning("DeviceToAccessoryInfo failed. {ErrorType}: {ErrorMessage}", exc.GetType().Name, exc.Message);
			}
		}
		return accessories;
	}
}
