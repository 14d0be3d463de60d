using RalroTia.SwdCamera.Models;
using Obrotec.Sdk.Models;

namespace RalroTia.Extensions;

public static class StatusCodeExtension
{
	/// <summary>
	/// Unavailable (busy) and any unknown status are both reported to the driver as Error.
	/// </summary>
	public static DriverStatus ToDriverStatus(this StatusCode status) =>
		status switch
		{
			StatusCode.Success => DriverStatus.OK,
			StatusCode.NotSupported => DriverStatus.NotImplemented,
			StatusCode.Timeout => DriverStatus.Timeout,
			StatusCode.Unavailable => DriverStatus.Error,
			StatusCode.InternalError => DriverStatus.Error,
			_ => DriverStatus.Error
		};
}
