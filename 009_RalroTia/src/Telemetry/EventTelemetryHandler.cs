/*
 * Turns device and application notifications into Application Insights custom events. Each Handle
 * overload flattens its notification into a map of string properties and passes it to Publish.
 * Publish names the event after the notification's runtime type with a "WinDriver." prefix, obeys
 * the basic telemetry switch, and logs rather than throws when sending fails. AppStatus also
 * serializes the device list into one JSON property and adds facts read from the registry through
 * AppInformation. All firmware versions pass through VersionToString, so every event reports them
 * in the same shortened form.
 */
using RalroTia.Models.Notification;
using Obrotec.Device.Model;
using Obrotec.Sdk.Models;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace RalroTia.Telemetry;

public class EventTelemetryHandler : IEventTelemetryHandler
{
    private readonly TelemetryClient _telemetry;
    private readonly ILogger<EventTelemetryHandler> _logger;

    public EventTelemetryHandler(TelemetryClient telemetry, ILogger<EventTelemetryHandler> logger)
    {
        _telemetry = telemetry;
        _logger = logger;
    }

    public void Handle(FirmwareChanged notification)
    {
        // GetType() gives the runtime type, so the event name follows the actual notification
        // class, e.g. "WinDriver.FirmwareChanged".
        Publish(notification.GetType(), new Dictionary<string, string>
        {
            ["ConnectionType"] = notification.ConnectionType.ToString(),
            ["Model"] = notification.Model.ToString(),
            ["SerialNumber"] = notification.Serial,
            ["FromFirmwareVersion"] = VersionToString(notification.FromFirmwareVersion),
            ["ToFirmwareVersion"] = VersionToString(notification.ToFirmwareVersion)
        });
    }

    public void Handle(FirmwareChangeFailed notification)
    {
        // The keys match those of FirmwareChanged, with Reason added, so success and failure
        // events can be queried by the same property names.
        Publish(notification.GetType(), new Dictionary<string, string>
        {
            ["ConnectionType"] = notification.ConnectionType.ToString(),
            ["Model"] = notification.Model.ToString(),
            ["SerialNumber"] = notification.Serial,
            ["FromFirmwareVersion"] = VersionToString(notification.FromFirmwareVersion),
            ["ToFirmwareVersion"] = VersionToString(notification.ToFirmwareVersion),
            ["Reason"] = notification.Reason
        });
    }

    public void Handle(FeatureApplied notification)
    {
        Publish(notification.GetType(), new Dictionary<string, string>
        {
            ["ConnectionType"] = notification.ConnectionType.ToString(),
            ["Model"] = notification.Model.ToString(),
            ["SerialNumber"] = notification.Serial,
            ["FirmwareVersion"] = VersionToString(notification.FirmwareVersion),
            ["Feature"] = notification.Feature
        });
    }

    public void Handle(FeatureApplyFailed notification)
    {
        Publish(notification.GetType(), new Dictionary<string, string>
        {
            ["ConnectionType"] = notification.ConnectionType.ToString(),
            ["Model"] = notification.Model.ToString(),
            ["SerialNumber"] = notification.Serial,
            ["FirmwareVersion"] = VersionToString(notification.FirmwareVersion),
            ["Feature"] = notification.Feature,
            ["Reason"] = notification.Reason
        });
    }

    public void Handle(FramingChanged notification)
    {
        // The framing modes are written with ToString on both sides, so the before and after
        // values use the same text form.
        Publish(notification.GetType(), new Dictionary<string, string>
        {
            ["ConnectionType"] = notification.ConnectionType.ToString(),
            ["Model"] = notification.Model.ToString(),
            ["SerialNumber"] = notification.Serial,
            ["FirmwareVersion"] = VersionToString(notification.FirmwareVersion),
            ["FromFraming"] = notification.FromFraming.ToString(),
            ["ToFraming"] = notification.ToFraming.ToString()
        });
    }

    public void Handle(AppStatus notification)
    {
        // The whole device list is one property value, so the value-length limit in the comment
        // below applies to the JSON of all devices together.
        Dictionary<string, string> properties = new()
        {
            // Telemetry event detail length limits: 'Event name' 512, 'Property name' 150, 'Property value' 8,192
            // https://learn.microsoft.com/en-us/azure/azure-monitor/service-limits#application-insights
            ["Devices"] = GetDevicesJson(notification)
        };

        var driverFlightingTargetRing = AppInformation.GetDriverFlightingTargetRing(_logger);
        // The ring is stored as an empty string when it can't be read, so the property is always
        // present on AppStatus events.
        properties["DriverFlightingTargetRing"] = driverFlightingTargetRing ?? "";

        var crestronUcEngineVersion = AppInformation.GetCrestronUcEngineVersion(_logger);
        // The vendor properties are added only when the version lookup returns a value; on other
        // hardware they are left out rather than sent empty.
        if (crestronUcEngineVersion != null)
        {
            properties["RoomVendorSoftwareType"] = "Crestron UC-Engine";
            properties["RoomVendorSoftwareVersion"] = crestronUcEngineVersion;
        }

        var roomSoftwareMode = AppInformation.GetCrestronUcEngineRoomMode(_logger);
        // This property is always present; it reads "Unknown" when the room mode can't be
        // detected.
        properties["RoomSoftwareMode"] = roomSoftwareMode.ToString();

        Publish(notification.GetType(), properties);
    }

    private static string GetDevicesJson(AppStatus notification)
    {
        // The projection is lazy and is enumerated once by the serializer; a missing framing mode
        // becomes "" and a missing firmware version becomes "" through VersionToString.
        var deviceData = notification.Devices.Select(d => new TelemetryDeviceInfo(
            ConnectionType: d.ConnectionType.ToString(),
            Model: d.Model.ToString(),
            SerialNumber: d.Serial,
            FirmwareVersion: VersionToString(d.FirmwareVersion),
            FramingMode: d.FramingMode?.ToString() ?? "",
            ConnectedCameraCount: d.ConnectedCameraCount,
            ConnectedDeviceSerials: d.ConnectedDeviceSerials
        ));

        // Passing the generated context's type info lets System.Text.Json serialize the sequence
        // from that context's metadata instead of runtime reflection.
        return JsonSerializer.Serialize(deviceData, HcsJsonContext.Default.IEnumerableTelemetryDeviceInfo);
    }

    private void Publish(Type telemetryType, IDictionary<string, string> properties)
    {
        // With basic telemetry disabled nothing is sent or logged, although AppStatus has already
        // done its registry reads by the time it gets here.
        if (!Config.TelemetryBasicEnabled)
        {
            return;
        }

        // Publish telemetry has both the CustomEvent and the custom properties (this is where the 'value' shows)
        EventTelemetry eventTelemetry = new("WinDriver." + telemetryType.Name);
        foreach (var property in properties)
        {
            // The source is a dictionary, so its keys are unique and Add on the fresh event's
            // property bag can't hit a duplicate key.
            eventTelemetry.Properties.Add(property.Key, property.Value);
        }

        // A failure in TrackEvent is logged and not rethrown, so the caller that raised the
        // notification carries on.
        try
        {
            _telemetry.TrackEvent(eventTelemetry);
            _logger.LogInformation("{TelemetryEventName} telemetry sent.", eventTelemetry.Name);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error sending '{TelemetryEventName}' telemetry: {ErrorMessage}", eventTelemetry.Name, ex.Message);
        }
    }

    /// <summary>
    /// A null version becomes "". When set, the sub-device version is used in preference to the
    /// main one, and prerelease or metadata parts are dropped, so 9.0.0-prw9 is reported as 9.0.0.
    /// </summary>
    private static string VersionToString(FirmwareVersion? version)
    {
        if (version != null)
        {
            // HCD + HCU firmware with Prerelease i.e. '9.0.0-prw9' can be combined as '0.0.0'
            return (version.SubDevice ?? version.MainDevice).WithoutPrereleaseOrMetadata().ToString()!;
        }

        return "";
    }
}
