using RalroTia.SwdCamera.Models;
using Obrotec.Sdk.Models;

namespace RalroTia.Extensions;

public static class StatusCodeExtension
{
	/// <summary>
	/// Busy and any unknown status are both reported to the driver as Error.
	/// </summary>
	public static DriverStatus ToDriverStatus(this StatusCode status) =>
		status switch
		{
			StatusCode.Success => DriverStatus.OK,
			StatusCode.NotImplemented => DriverStatus.NotImplemented,
			StatusCode.Timeout => DriverStatus.Timeout,
			StatusCode.Busy => DriverStatus.Error,
			StatusCode.Error => DriverStatus.Error,
			_ => DriverStatus.Error
		};
}
