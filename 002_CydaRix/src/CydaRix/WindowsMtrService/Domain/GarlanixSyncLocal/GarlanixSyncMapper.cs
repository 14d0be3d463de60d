/*
 * Converts protobuf messages from the local Garlanix Sync API into the service's own GarlanixSync
 * records. ToProductInfo is the root: it calls ToDeviceInfo for each device and the settings
 * mappers for nested configurations. Those mappers return null when their input message is null.
 * Enum values become strings through WireName, which prefers the proto's original enum name. Unix
 * timestamps of zero become null instead of the 1970 epoch.
 */
using System.Reflection;
using Google.Protobuf.Reflection;
using Garlanix.Proto;
using GarlanixSyncDevice = Garlanix.Proto.Device;
using GarlanixSyncScheduledUpdateInfo = Garlanix.Proto.ScheduledUpdate;

namespace CydaRix.WindowsMtrService.Domain.GarlanixSyncLocal;

public static class GarlanixSyncMapper
{
	public static GarlanixSyncProductInfo ToProductInfo(Product product)
	{
		return new GarlanixSyncProductInfo
		{
			Uuid = product.Uuid,
			Model = WireName(product.Model),
			Name = product.Name,
			SerialNumber = product.SerialNumber,
			FirmwarePackageVersion = product.FirmwarePackageVersion,
			LastFirmwareUpdateUtc = FromUnixSeconds(product.LastFirmwareUpdateTime),
			ConnectionState = ConnectionStateName(product.ConnectionState),
			UpdateState = UpdateStateName(product.UpdateState),
			IsInUse = IsStreaming(product.ConnectionState),
			Devices = product.Devices.Select(ToDeviceInfo).ToList(),
			RightSight = ToRightSight(product.RightSightConfiguration),
			VideoSettings = ToVideoSettings(product.VideoSettingsConfiguration),
			Ble = ToBleSettings(product.BleConfiguration),
			ScheduledUpdate = ToScheduledUpdate(product.ScheduledUpdate)
		};
	}

	public static GarlanixSyncRightSight? ToRightSight(RightSightConfiguration? configuration)
	{
		return configuration is null
			? null
			: new GarlanixSyncRightSight
			{
				Enabled = configuration.Enabled,
				Mode = WireName(configuration.Mode),
				Status = WireName(configuration.Status)
			};
	}

	public static GarlanixSyncVideoSettings? ToVideoSettings(VideoSettingsConfiguration? configuration)
	{
		return configuration is null
			? null
			: new GarlanixSyncVideoSettings
			{
				AntiFlickerMode = WireName(configuration.AntiFlickerMode),
				ErrorCode = configuration.ErrorCode,
				ErrorAtUtc = FromUnixMilliseconds(configuration.ErrorCodeTs)
			};
	}

	public static GarlanixSyncBleSettings? ToBleSettings(BleConfiguration? configuration)
	{
		return configuration is null ? null : new GarlanixSyncBleSettings { Mode = WireName(configuration.BleMode) };
	}

	public static GarlanixSyncDisplaySettings? ToDisplaySettings(DisplayConfiguration? configuration)
	{
		return configuration is null
			? null
			: new GarlanixSyncDisplaySettings
			{
				BrightnessCurrent = configuration.BrightnessCurrent,
				BrightnessMin = configuration.BrightnessMin,
				BrightnessMax = configuration.BrightnessMax
			};
	}

	public static GarlanixSyncAudioSettings? ToAudioSettings(AudioSettings? settings)
	{
		return settings is null
			? null
			: new GarlanixSyncAudioSettings
			{
				SpeakerBoost = settings.SpeakerBoost,
				NoiseReduction = settings.NoiseReduction,
				ReverbMode = WireName(settings.ReverbMode)
			};
	}

	public static GarlanixSyncDeviceInfo ToDeviceInfo(GarlanixSyncDevice device)
	{
		return new GarlanixSyncDeviceInfo
		{
			Uuid = device.Uuid,
			Name = device.Name,
			FormFactor = WireName(device.FormFactor),
			DeviceClass = WireName(device.DeviceClass),
			IsConnectedToHost = device.IsConnectedToHost,
			SerialNumber = device.SerialNumber,
			ConnectionState = ConnectionStateName(device.ConnectionState),
			UpdateState = UpdateStateName(device.UpdateState),
			Properties = MapProperties(device.Properties),
			Components = device.Information.Select(info => new GarlanixSyncComponentInfo
			{
				Type = WireName(info.Type),
				Vid = info.Vid,
				Pid = info.Pid,
				FirmwareVersion = info.FirmwareVersion
			}).ToList(),
			Display = ToDisplaySettings(device.DisplayConfiguration),
			Audio = ToAudioSettings(device.AudioSettings)
		};
	}

	public static GarlanixSyncRoomInfo ToRoomInfo(RoomInformation room)
	{
		return new GarlanixSyncRoomInfo
		{
			RoomName = room.RoomName,
			MaxOccupancy = room.MaxOccupancy,
			NumOccupants = room.NumOccupants,
			OccupancyMode = WireName(room.RoomOccupancyMode)
		};
	}

	public static GarlanixSyncHostInfo ToHostInfo(HostInformation host, string protoApiVersion)
	{
		return new GarlanixSyncHostInfo
		{
			HostName = host.HostName,
			HardwareModel = host.HardwareModel,
			OperatingSystemName = host.OperatingSystemName,
			OperatingSystemVersion = host.OperatingSystemVersion,
			SyncVersion = host.SyncVersion,
			RoomName = host.RoomName,
			ProtoApiVersion = protoApiVersion
		};
	}

	public static GarlanixSyncProductConfiguration ToProductConfiguration(GetProductConfigurationResponse response)
	{
		// Both maps are keyed by form-factor name, so the missing-device check can compare them
		// key by key.
		Dictionary<string, uint> expected = MapFormFactorCounts(response.ExpectedDeviceCount);
		Dictionary<string, uint> actual = MapFormFactorCounts(response.ActualDeviceCount);
		return new GarlanixSyncProductConfiguration
		{
			ProductUuid = response.ProductUuid,
			ExpectedDeviceCount = expected,
			ActualDeviceCount = actual,
			HasMissingDevices = expected.Any(kvp => kvp.Value > (actual.TryGetValue(kvp.Key, out var currentCount) ? currentCount : 0))
		};
	}

	public static GarlanixSyncLatestFirmware ToLatestFirmware(GetLatestFirmwareByProductIdResponse response, string installedVersion)
	{
		return new GarlanixSyncLatestFirmware
		{
			ProductUuid = response.ProductUuid,
			LatestFirmwarePackageVersion = response.LatestFirmwarePackageVersion,
			PublishedUtc = FromUnixSeconds(response.LatestFirmwarePublishedDate),
			ReleaseNotesUri = response.LatestFirmwareReleaseNotesUri,
			UpdateAvailable = !string.IsNullOrEmpty(response.LatestFirmwarePackageVersion) &&
			                  !string.Equals(response.LatestFirmwarePackageVersion, installedVersion, StringComparison.OrdinalIgnoreCase)
		};
	}

	public static GarlanixSyncFirmwareProgress ToFirmwareProgress(FirmwareUpdateProgress progress)
	{
		return new GarlanixSyncFirmwareProgress
		{
			ProductUuid = progress.ProductUuid,
			DeviceUuid = progress.DeviceUuid,
			FirmwarePackageVersion = progress.FirmwarePackageVersion,
			CurrentProgress = progress.CurrentProgress,
			OverallProgress = progress.OverallProgress,
			RemainingUpdateTimeSeconds = progress.RemainingUpdateTime
		};
	}

	public static GarlanixSyncScheduledUpdate? ToScheduledUpdate(GarlanixSyncScheduledUpdateInfo? scheduled)
	{
		return scheduled is null
			? null
			: new GarlanixSyncScheduledUpdate
			{
				UpdatePackageVersion = scheduled.UpdatePackageVersion,
				EarliestUtc = DateTimeOffset.FromUnixTimeSeconds((long)scheduled.EarliestTime).UtcDateTime,
				LatestUtc = DateTimeOffset.FromUnixTimeSeconds((long)scheduled.LatestTime).UtcDateTime
			};
	}

	public static IReadOnlyList<GarlanixSyncError> ToErrors(IEnumerable<Garlanix.Proto.Error> errors)
	{
		return errors.Select(e => new GarlanixSyncError { ErrorCode = e.ErrorCode, ErrorMessage = e.ErrorMessage }).ToList();
	}

	public static bool IsStreaming(SyncConnectionState state) =>
		state is SyncConnectionState.HostViaConsent or SyncConnectionState.GuestViaConsent or SyncConnectionState.Streaming;

	/// <summary>
	/// Accepts either the proto wire name or the C# enum member name, compared case-insensitively.
	/// Blank or unmatched input yields Unknown.
	/// </summary>
	public static Product.Types.Model ParseModel(string model)
	{
		if (string.IsNullOrWhiteSpace(model))
		{
			return Product.Types.Model.Unknown;
		}

		foreach (Product.Types.Model value in Enum.GetValues<Product.Types.Model>())
		{
			if (string.Equals(WireName(value), model, StringComparison.OrdinalIgnoreCase) ||
			    string.Equals(value.ToString(), model, StringComparison.OrdinalIgnoreCase))
			{
				return value;
			}
		}

		return Product.Types.Model.Unknown;
	}

	/// <summary>
	/// The result uses case-insensitive keys. If two entries map to names that differ only in case,
	/// the later one overwrites the earlier.
	/// </summary>
	private static Dictionary<string, string> MapProperties(IDictionary<uint, string> properties)
	{
		var mapped = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		foreach (var (key, value) in properties)
		{
			// Keys that are not defined Property values keep their decimal text. This includes
			// keys above int.MaxValue, which turn negative when cast and so fail the check, so the
			// original uint is printed.
			string name = Enum.IsDefined(typeof(GarlanixSyncDevice.Types.Property), (int)key)
				? WireName((GarlanixSyncDevice.Types.Property)(int)key)
				: key.ToString();
			mapped[name] = value;
		}

		return mapped;
	}

	private static Dictionary<string, uint> MapFormFactorCounts(IDictionary<uint, uint> counts)
	{
		var mapped = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
		foreach (var (key, value) in counts)
		{
			string name = Enum.IsDefined(typeof(GarlanixSyncDevice.Types.FormFactor), (int)key)
				? WireName((GarlanixSyncDevice.Types.FormFactor)(int)key)
				: key.ToString();
			mapped[name] = value;
		}

		return mapped;
	}

	private static DateTime? FromUnixSeconds(uint seconds) =>
		seconds == 0 ? null : DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime;

	private static DateTime? FromUnixMilliseconds(ulong milliseconds) =>
		milliseconds == 0 ? null : DateTimeOffset.FromUnixTimeMilliseconds((long)milliseconds).UtcDateTime;

	public static string ConnectionStateName(SyncConnectionState state) =>
		WireName(state).Replace("SYNC_CONNECTION_STATE_", string.Empty, StringComparison.Ordinal);

	private static string UpdateStateName(SyncUpdateState state) =>
		WireName(state).Replace("SYNC_UPDATE_STATE_", string.Empty, StringComparison.Ordinal);

	private static string WireName<TEnum>(TEnum value)
		where TEnum : struct, Enum
	{
		// For a value that is not a named member, ToString returns the number, GetField finds
		// nothing, and that number text is returned.
		string name = value.ToString();
		FieldInfo? field = typeof(TEnum).GetField(name);
		// OriginalNameAttribute is where protobuf code generation records the enum value's name
		// from the .proto file.
		OriginalNameAttribute? attribute = field?.GetCustomAttributes(typeof(OriginalNameAttribute), false)
			.OfType<OriginalNameAttribute>()
			.FirstOrDefault();
		return attribute?.Name ?? name;
	}
}
