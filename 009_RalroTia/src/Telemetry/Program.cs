using System;
using Obrotec.AppHostId;
using Microsoft.ApplicationInsights.Extensibility;
namespace RalroTia.Telemetry
{
	/// <summary>
	/// Stamps the Application Insights Cloud RoleName/RoleInstance and applies the
	/// Component.Version (taken from the assembly version) so the AI portal can
	/// group telemetry by host and build version. Idempotent: telemetry that already
	/// carries the right RoleName is skipped.
	/// </summary>
	internal class TelemetryInitializer : ITelemetryInitializer
	{
		public void Initialize(Microsoft.ApplicationInsights.Channel.ITelemetry telemetry)
		{
			// The role name doubles as the already-stamped marker, so a row that arrives with it
			// set keeps its existing instance, version and properties untouched.
			if (telemetry.Context.Cloud.RoleName == "obrotec-windriver") return;
			telemetry.Context.Cloud.RoleName = "obrotec-windriver";
			telemetry.Context.Cloud.RoleInstance = HostIdResolver.GetHostId();
			// Version is null only when the assembly name carries none; an empty string is written
			// instead.
			telemetry.Context.Component.Version = GetAssemblyVersion() ?? "";

			// Attach host-class properties (OS platform/version, manufacturer, model)
			// as custom properties on every row.
			if (telemetry is Microsoft.ApplicationInsights.DataContracts.ISupportProperties props)
			{
				// Indexer assignment overwrites any values already set under these keys.
				var p = props.Properties;
				p["osPlatform"] = Environment.OSVersion.Platform.ToString();
				p["osVersion"] = Environment.OSVersion.Version.ToString();
				p["hostManufacturer"] = HostInformation.GetManufacturer();
				p["hostModel"] = HostInformation.GetModel();
			}
		}

		private static string? GetAssemblyVersion()
		{
			return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString();
		}
	}
}
