/*
 * Runs a background loop that, on a configured weekly schedule, updates firmware on monitored
 * cameras and then applies their registered feature options and framing toggles. StartAsync ticks
 * every 30 seconds and asks TimeToUpdate whether the stored UTC next-update time has passed; the
 * static GetNextUpdateTime helpers derive that time from allowed weekdays, an hour of day and a
 * random start delay. When due, UpdateSoftwareIfRequired picks for each device the newest firmware
 * from local folders or the remote release server, installs it when it is newer and the device is
 * not streaming, and follows it with a feature update. Devices with no firmware attempt get their
 * feature update in a second pass. Suspend and Resume gate the loop without stopping it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using RalroTia.Cameras;
using RalroTia.Extensions;
using RalroTia.Logging;
using RalroTia.Models;
using RalroTia.Models.Notification;
using RalroTia.Telemetry;
using RalroTia.Utils;
using Obrotec.CertificateAuthority.Client;
using Obrotec.Device.Model;
using Obrotec.AppHostId;
using Obrotec.Logging;
using Obrotec.Sdk;
using Obrotec.Sdk.Models;
using Obrotec.Sdk.Upgraders;
using Obrotec.Sdk.FramingModeCore;
using Obrotec.Resources;
using Microsoft.Extensions.Logging;

namespace RalroTia.Services
{
    public class SoftwareUpdater : ISoftwareUpdater
    {
        /// <summary>
        /// Subfolder name passed to ProgramFilePaths.GetFirmwareFolder to locate the Falcon base
        /// firmware files (*.cpio).
        /// </summary>
        private const string FALCON_FIRMWARE_SUBFOLDER = "Falcon";

        /// <summary>
        /// How often the loop in StartAsync wakes up to check the schedule, so an update starts at
        /// most this long after its due time.
        /// </summary>
        private static readonly TimeSpan SW_UPDATE_LOOP_INTERVAL = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Pause before touching any device once an update is due (see UpdateSoftwareIfRequired).
        /// </summary>
        private static readonly TimeSpan SW_UPDATE_START_GRACE = TimeSpan.FromSeconds(30);

        private readonly ILogger<SoftwareUpdater> _logger;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ISdk _sdk;
        private readonly IEventTelemetryHandler _telemetryHandler;
        private readonly ICameraManager _cameraManager;

        /// <summary>
        /// Set by Suspend and cleared by Resume; while true, ticks are ignored and the schedule is
        /// not advanced, so a due update runs on the first tick after Resume.
        /// </summary>
        private bool _suspended;

        /// <summary>
        /// Next due time in UTC, compared against DateTime.UtcNow in TimeToUpdate.
        /// DateTime.MinValue is a sentinel meaning that the next tick should compute the first
        /// scheduled time.
        /// </summary>
        private DateTime _firmwareNextUpdateUtc;

        public SoftwareUpdater(
            IHttpClientFactory httpClientFactory,
            ISdk sdk,
            IEventTelemetryHandler telemetryHandler,
            ICameraManager cameraManager,
            ILogger<SoftwareUpdater>? logger = null)
        {
            // Falls back to a logger from LogFactory when none is injected.
            _logger = logger ?? LogFactory.CreateLogger<SoftwareUpdater>();
            _httpClientFactory = httpClientFactory;
            _sdk = sdk;
            _telemetryHandler = telemetryHandler;
            _cameraManager = cameraManager;
            _suspended = false;
            // With update-on-startup, the due time is set to now, so the first tick (30 s later)
            // already counts as due. Otherwise the MinValue sentinel makes the first tick compute
            // the first scheduled time. A negative hour of day disables both cases (see
            // TimeToUpdate).
            SetNextUpdateTime(Config.SoftwareUpdateOnStartup ? DateTime.Now : DateTime.MinValue);
        }

        public async Task StartAsync(CancellationToken ct)
        {
            // Tags log output from this async flow with the service name.
            AsyncId.Set(nameof(SoftwareUpdater));

            using PeriodicTimer timer = new(SW_UPDATE_LOOP_INTERVAL);
            _logger.LogDebug("{ServiceName} started.", nameof(SoftwareUpdater));

            // The update is awaited inside the loop, so a long update holds up later ticks rather
            // than overlapping with them. The loop ends once cancellation is requested.
            while (!ct.IsCancellationRequested && await timer.WaitForNextTickAsync(ct))
            {
                // Checking _suspended first means a suspended updater does not advance the
                // schedule either.
                if (!_suspended && TimeToUpdate())
                {
                    await UpdateSoftwareIfRequired(ct);
                }
            }

            _logger.LogDebug("{ServiceName} stopped.", nameof(SoftwareUpdater));
        }

        public void Suspend()
        {
            _suspended = true;
            _logger.LogDebug("{ServiceName} suspended.", nameof(SoftwareUpdater));
        }

        public void Resume()
        {
            _suspended = false;
            _logger.LogDebug("{ServiceName} resumed.", nameof(SoftwareUpdater));
        }

        /// <summary>
        /// Returns true at most once per scheduled slot, because reaching the due time moves it
        /// forward before returning. A negative SoftwareUpdateHourOfDay turns scheduled updates off
        /// entirely, including the update-on-startup case.
        /// </summary>
        private bool TimeToUpdate()
        {
            if (Config.SoftwareUpdateHourOfDay < 0)
            {
                return false;
            }

            // Calculate the next update time at startup if required.
            if (_firmwareNextUpdateUtc == DateTime.MinValue)
            {
                // At startup, the current hour still qualifies. For example, with hour 3 and a
                // start at 03:20, the update can still happen later within hour 3 today.
                DateTime nextUpdateTime = GetNextUpdateTime(allowCurrentHour: true);
                SetNextUpdateTime(nextUpdateTime);
            }
            // Update software, and calculate the next update time if update time has been reached.
            else if (DateTime.UtcNow >= _firmwareNextUpdateUtc)
            {
                // The next slot is searched from one hour ahead, so the update that is just
                // starting cannot be scheduled again. Example: with hour 3 and a due time reached
                // at 03:05, the search starts at 04:05, and 4 > 3 moves it to the next allowed
                // day.
                DateTime nextUpdateTime = GetNextUpdateTime(allowCurrentHour: false);
                SetNextUpdateTime(nextUpdateTime);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Instance overload that reads the schedule from Config and searches from local now, or
        /// from now plus one hour when the current hour must be excluded. The result is local time;
        /// SetNextUpdateTime converts it to UTC.
        /// </summary>
        public DateTime GetNextUpdateTime(bool allowCurrentHour)
        {
            return GetNextUpdateTime(
                Config.SoftwareUpdateDaysOfWeek,
                Config.SoftwareUpdateHourOfDay,
                Config.SoftwareUpdateRandomStartSeconds,
                after: DateTime.Now.AddHours(allowCurrentHour ? 0 : 1));
        }

        /// <summary>
        /// Stores the given time as UTC and logs both forms. DateTime.MinValue is stored unchanged,
        /// so it still acts as the recompute sentinel checked by TimeToUpdate.
        /// </summary>
        public void SetNextUpdateTime(DateTime time)
        {
            if (time == DateTime.MinValue)
            {
                _firmwareNextUpdateUtc = DateTime.MinValue;
                return;
            }

            DateTime updateTimeUtc = time.ToUniversalTime();
            _firmwareNextUpdateUtc = updateTimeUtc;
            _logger.LogDebug(
                "Next software update check: {LocalUpdateTime:yyyy-MM-dd HH:mm:ss} ({UtcUpdateTime:yyyy-MM-ddTHH:mm:ssZ}).",
                time,
                updateTimeUtc);
        }

        /// <summary>
        /// Combines a date, a time of day and a random delay. Example: days {Monday}, hour 3, after
        /// Sunday 10:15. Since 10 &gt; 3, the search starts Monday, Monday is allowed, and the time
        /// is 03:00 plus 0–3599 s. The result keeps the Kind of the after argument.
        /// </summary>
        public static DateTime GetNextUpdateTime(
            ISet<DayOfWeek> daysOfWeek,
            int hourOfDay,
            int startDelayMaxSeconds,
            DateTime after)
        {
            // Out-of-range hours are pulled into 0..23. For example, 30 becomes 23, and a negative
            // value becomes 0 here, although TimeToUpdate never calls this with one.
            hourOfDay = Math.Clamp(hourOfDay, 0, 23);

            DateTime updateDate = GetUpdateDate(daysOfWeek, hourOfDay, after);
            TimeSpan timeOfDay = GetUpdateTimeOfDay(hourOfDay, updateDate, after);
            TimeSpan startDelay = GetRandomStartDelay(timeOfDay, startDelayMaxSeconds);
            return updateDate + timeOfDay + startDelay;
        }

        internal static DateTime GetUpdateDate(ISet<DayOfWeek> daysOfWeek, int hourOfDay, DateTime after)
        {
            // If the after time's hour is already past the update hour, today is out and the
            // search starts tomorrow. If it equals the hour, today still counts.
            DateTime afterDate = after.Hour <= hourOfDay ? after.Date : after.Date.AddDays(1);
            // An empty set means every day is allowed. Otherwise, days are added until the weekday
            // is in the set.
            while (daysOfWeek.Count > 0 && !daysOfWeek.Contains(afterDate.DayOfWeek))
            {
                afterDate = afterDate.AddDays(1);
            }

            return afterDate;
        }

        private static TimeSpan GetUpdateTimeOfDay(int hourOfDay, DateTime updateDate, DateTime after)
        {
            // Only when the chosen date is the after date and the after time falls inside the
            // update hour is the exact after time used; otherwise it is the top of the hour. This
            // keeps the result from landing before the after time.
            return after.Date == updateDate && after.Hour == hourOfDay ? after.TimeOfDay : TimeSpan.FromHours(hourOfDay);
        }

        /// <summary>
        /// Picks a random delay that keeps the start inside the same clock hour. Only minutes and
        /// seconds of timeOfDay count: at 03:20:30 the limit is 3600 - 1200 - 30 = 2370, and at a
        /// whole hour it is 3600.
        /// </summary>
        internal static TimeSpan GetRandomStartDelay(TimeSpan timeOfDay, int maxStartDelaySeconds)
        {
            const int secondsPerHour = 60 * 60;
            int secondsUntilNextHour = secondsPerHour - (timeOfDay.Minutes * 60) - timeOfDay.Seconds;
            // Negative settings become 0. Because Random.Next's upper bound is exclusive, the
            // delay is in 0..max-1 seconds, and a max of 0 gives no delay.
            maxStartDelaySeconds = Math.Clamp(maxStartDelaySeconds, 0, secondsUntilNextHour);

            Random rand = new();
            return TimeSpan.FromSeconds(rand.Next(0, maxStartDelaySeconds));
        }

        /// <summary>
        /// Runs one full update pass. Every exception, including cancellation during the grace
        /// delay, is logged and swallowed, so the scheduling loop continues.
        /// </summary>
        private async Task UpdateSoftwareIfRequired(CancellationToken ct)
        {
            // Wait to give gRPC services time to retry any ongoing operations that was disrupted on stop/start.
            _logger.LogDebug("Software update will start in {Seconds} seconds.", SW_UPDATE_START_GRACE.TotalSeconds);

            try
            {
                // The grace delay runs after the schedule has already advanced, so a cancelled or
                // failed pass is not retried until the next slot.
                await Task.Delay(SW_UPDATE_START_GRACE, ct);

                IImmutableDictionary<string, IDevice> updateCandidates = _sdk.GetMonitoredDevices();
                if (!updateCandidates.Any())
                {
                    _logger.LogDebug("No update candidates found.");
                    return;
                }

                IList<string> firmwareUpdateAttempted = await ExecuteFirmwareUpdate(updateCandidates, ct);
                // Devices are read from the SDK again because the firmware pass can replace device
                // objects. Devices with a firmware attempt are excluded whether or not it
                // succeeded, because DeviceFirmwareAndFeatureUpdate has already run their feature
                // update.
                IEnumerable<IDevice> featureUpdateCandidates = _sdk.GetMonitoredDevices().Values.Where(c => !firmwareUpdateAttempted.Contains(c.Id));
                await ExecuteFeatureUpdate(featureUpdateCandidates.ToHashSet(), ct);
            }
            catch (Exception e)
            {
                ErrorHandler.LogException(_logger, e, nameof(SoftwareUpdater.UpdateSoftwareIfRequired));
            }
        }

        /// <summary>
        /// Returns the IDs of devices whose firmware install was started. Downloaded firmware is
        /// reused across devices of the same connection type and model, and the temporary files are
        /// deleted at the end.
        /// </summary>
        private async Task<IList<string>> ExecuteFirmwareUpdate(
            IImmutableDictionary<string, IDevice> updateCandidates,
            CancellationToken ct)
        {
            List<string> updateAttempted = new();

            _logger.LogInformation(
                "Found {UpdateCandidatesCount} firmware update candidates: {UpdateCandidates}.",
                updateCandidates.Count,
                string.Join(", ", updateCandidates.Keys));

            Dictionary<string, string> hostMetadata = GetHostMetadata(_logger);
            // Cache of firmware per (connection type, model). Only found firmware is cached, so
            // when a model has no newer firmware for one device, the lookup repeats for the next
            // device of that model.
            Dictionary<(ConnectionType, DeviceModel), FirmwarePathInfo?> firmwarePaths = new();
            foreach (IDevice device in updateCandidates.Values)
            {
                // Checked before the firmware lookup so streaming devices trigger no local scan or
                // download; ShouldUpdateDevice checks again just before installing.
                if (SkipUpdateWhenStreaming(device))
                {
                    continue;
                }

                (ConnectionType, DeviceModel) firmwareCacheKey = (device.ConnectionType, device.Model);
                FirmwarePathInfo? firmwareForDeviceModel = firmwarePaths.GetValueOrDefault(firmwareCacheKey);
                // The lookup runs only on a cache miss, and only a non-null result is added. A
                // cached entry was found for another device of that model, so it may not be newer
                // than this device's version; ShouldUpdateDevice settles that.
                if (firmwareForDeviceModel == null &&
                    (firmwareForDeviceModel = await GetMostRecentFirmwareForDevice(device, hostMetadata, ct)) != null)
                {
                    firmwarePaths.Add(firmwareCacheKey, firmwareForDeviceModel);
                }

                if (firmwareForDeviceModel == null)
                {
                    // Used only for the log message; "N/A" stands in when no version value is
                    // available.
                    string currentFirmwareVersion = (await device.GetFirmwareVersion(ct)).Value?.ToString(FirmwareStringFormat.Full) ?? "N/A";
                    _logger.LogInformation(
                        "Not updating {Manufacturer} {DeviceModel} (ID={DeviceId}), no update found or the current version '{FirmwareVersion}' is the latest.",
                        device.Manufacturer,
                        device.Model,
                        device.Id,
                        currentFirmwareVersion);
                    continue;
                }

                bool shouldUpdateDevice = await ShouldUpdateDevice(device, firmwareForDeviceModel.Version, ct);
                if (!shouldUpdateDevice)
                {
                    continue;
                }

                // The ID is recorded before installing, so a device whose install throws or fails
                // still counts as attempted and is left out of the later feature pass.
                updateAttempted.Add(device.Id);
                await DeviceFirmwareAndFeatureUpdate(device, firmwareForDeviceModel, ct);
            }

            // Delete the temporary firmware files downloaded from the release server.
            foreach (FirmwarePathInfo f in firmwarePaths.Values.Where(
                f => f.Source == FileSource.ReleaseServer))
            {
                // Only release-server downloads are temporary; local firmware files are never
                // deleted. Files are deleted only after the loop because later devices of the same
                // model reuse the cached path.
                SafeDeleteFile(f.FilePath);
            }

            return updateAttempted;
        }

        /// <summary>
        /// Second pass for devices that had no firmware attempt. A single CaClient is shared across
        /// these devices, and a device without a serial is skipped with a warning.
        /// </summary>
        private async Task ExecuteFeatureUpdate(ISet<IDevice> updateCandidates, CancellationToken ct)
        {
            if (!updateCandidates.Any())
            {
                return;
            }

            if (!Config.FeatureUpdateEnabled)
            {
                _logger.LogDebug(
                    "Camera feature update is disabled. Not updating: {DeviceIds}",
                    string.Join(", ", updateCandidates.Select(d => d.Id)));
                return;
            }

            _logger.LogDebug(
                "Running feature update check for {UpdateCandidatesCount} cameras: {UpdateCandidates}.",
                updateCandidates.Count,
                string.Join(", ", updateCandidates.Select(c => c.Id)));

            // Primary and alternate certificate authority URLs come from Config; the first
            // argument is passed as null.
            var caClient = new CaClient(
                null,
                Config.CertificateAuthorityUrl,
                [Config.CertificateAuthorityAlternateUrl]);

            foreach (IDevice candidate in updateCandidates)
            {
                if (string.IsNullOrWhiteSpace(candidate.Serial))
                {
                    _logger.LogWarning(
                        "Serial number not found for device {Manufacturer} {DeviceModel} (ID={DeviceId}).",
                        candidate.Manufacturer,
                        candidate.Model,
                        candidate.Id);
                    continue;
                }

                await DeviceFeatureUpdate(_logger, _telemetryHandler, caClient, candidate, ct);
            }
        }

        /// <summary>
        /// Builds the host description sent with remote firmware queries. Missing values fall back
        /// to defaults, and the room vendor keys are added only when a Crestron UC-Engine version
        /// is found.
        /// </summary>
        private static Dictionary<string, string> GetHostMetadata(ILogger logger)
        {
            AssemblyName? assemblyName = Assembly.GetEntryAssembly()?.GetName();
            var hostMetadata = new Dictionary<string, string>
            {
                ["osPlatform"] = Environment.OSVersion.Platform.ToString(),
                ["osVersion"] = Environment.OSVersion.Version.ToString(),
                ["hostManufacturer"] = HostInformation.GetManufacturer(),
                ["hostModel"] = HostInformation.GetModel(),
                ["hostApplication"] = assemblyName?.Name ?? "RalroTia",
                ["hostApplicationVersion"] = assemblyName?.Version?.ToString() ?? "0.0.0.0",
                ["driverFlightingTargetRing"] = AppInformation.GetDriverFlightingTargetRing(logger) ?? ""
            };
            string? crestronUcEngineVersion = AppInformation.GetCrestronUcEngineVersion(logger);
            if (crestronUcEngineVersion != null)
            {
                hostMetadata["roomVendorSoftwareType"] = "Crestron UC-Engine";
                hostMetadata["roomVendorSoftwareVersion"] = crestronUcEngineVersion;
            }
            return hostMetadata;
        }

        /// <summary>
        /// Remote firmware is queried only if it is newer than the best local file, or newer than
        /// the device itself when no local file is newer. Example: device 1.2, local 1.5, remote
        /// 1.4 gives the query threshold 1.5, so the remote result is null and local 1.5 is
        /// returned. With remote 1.6, the download is returned instead.
        /// </summary>
        private async Task<FirmwarePathInfo?> GetMostRecentFirmwareForDevice(IDevice device, Dictionary<string, string> hostMetadata, CancellationToken ct)
        {
            // The version value is read without checking IsSuccess.
            FirmwareVersion deviceFirmwareVersion = (await device.GetFirmwareVersion(ct)).Value;
            FirmwarePathInfo? mostRecentLocalFirmware = await GetMostRecentLocalFirmware(device, deviceFirmwareVersion, ct);
            FirmwareVersion firmwareVersion = mostRecentLocalFirmware?.Version ?? deviceFirmwareVersion;
            return await GetMostRecentRemoteFirmware(device, firmwareVersion, hostMetadata, ct) ?? mostRecentLocalFirmware;
        }

        private async Task<FirmwarePathInfo?> GetMostRecentLocalFirmware(IDevice device, FirmwareVersion greaterThan, CancellationToken ct)
        {
            // Combines Falcon base files and Windows Update repository files; Union removes
            // duplicate paths. The device's FirmwareChecker chooses the latest version among them.
            IEnumerable<string> firmwarePaths = GetFalconBaseFirmwarePaths(device).Union(GetWindowsUpdateFirmwarePaths(device));
            Result<LocalFirmwareInfo> latestVersion = await device.FirmwareChecker.GetLatestLocalVersion(firmwarePaths, ct);
            if (!latestVersion.IsSuccess)
            {
                return null;
            }

            FileSource firmwareSource = GetLocalFirmwareSource(latestVersion.Value.FilePath);
            _logger.LogDebug(
                "The latest local {DeviceModel} firmware source is '{FirmwareSource}' and the version is {FirmwareVersion}.",
                device.Model,
                firmwareSource,
                latestVersion.Value.FirmwareVersion);
            // Only strictly newer local firmware is returned; an equal version gives null.
            return latestVersion.Value.FirmwareVersion > greaterThan
                ? new FirmwarePathInfo(
                    latestVersion.Value.FirmwareVersion,
                    latestVersion.Value.FilePath,
                    firmwareSource)
                : null;
        }

        /// <summary>
        /// Returns the top-level *.cpio files in the Falcon firmware folder, only for Falcon IP
        /// devices. A missing folder or a file system error gives an empty array; errors are logged
        /// at debug level.
        /// </summary>
        private string[] GetFalconBaseFirmwarePaths(IDevice device)
        {
            if (device.IsFalconIpDevice())
            {
                string falconFirmwareFolder = ProgramFilePaths.GetFirmwareFolder(FALCON_FIRMWARE_SUBFOLDER);
                try
                {
                    if (Directory.Exists(falconFirmwareFolder))
                    {
                        return Directory.GetFiles(falconFirmwareFolder, "*.cpio", SearchOption.TopDirectoryOnly);
                    }
                }
                catch (Exception e)
                {
                    _logger.LogDebug(
                        "Failed to get Falcon base firmware paths for {Manufacturer} {DeviceModel}. {ErrorType}: {ErrorMessage}",
                        device.Manufacturer,
                        device.Model,
                        e.GetType().Name,
                        e.Message);
                }
            }

            return [];
        }

        /// <summary>
        /// Lists every file in the repository directories that match the device's pattern, apart
        /// from driver metadata (.cat, .inf, .pnf). Returns empty when the Windows Update source is
        /// disabled, no pattern exists, or the directory lookup throws.
        /// </summary>
        internal static IEnumerable<string> GetWindowsUpdateFirmwarePaths(IDevice device)
        {
            if (!Config.SoftwareUpdateWuSource)
            {
                ILogger<SoftwareUpdater> logger = LogFactory.CreateLogger<SoftwareUpdater>();
                logger.LogInformation("WU device firmware source is disabled by configuration.");
                return [];
            }

            try
            {
                string wuFilesRepository = ProgramFilePaths.GetWuFileRepositoryFolder();
                string? wuDirNamePattern = GetWuFileRepositoryDirectoryPattern(device);
                if (!string.IsNullOrWhiteSpace(wuDirNamePattern))
                {
                    // SelectMany is deferred, so the per-directory GetFiles calls run when the
                    // caller enumerates the result. The try here covers only the repository path
                    // and GetDirectories.
                    return Directory.GetDirectories(wuFilesRepository, wuDirNamePattern)
                        .SelectMany(d => Directory.GetFiles(d).Where(f => !EndsWithCaseInsensitive(f, ".cat", ".inf", ".pnf")));
                }
            }
            catch (Exception e)
            {
                ILogger<SoftwareUpdater> logger = LogFactory.CreateLogger<SoftwareUpdater>();
                logger.LogWarning(
                    "Could not get WU firmware paths for {Manufacturer} {DeviceModel}. {ErrorType}: {ErrorMessage}",
                    device.Manufacturer,
                    device.Model,
                    e.GetType().Name,
                    e.Message);
            }

            return [];
        }

        /// <summary>
        /// Only Obrotec devices with a non-zero PID get a pattern. The PID is written as four
        /// lowercase hex digits and the prefix depends on the connection type. For example, a USB
        /// device with PID 0x1A2B gives "obrotec_fw_usb_1a2b.inf_*". Other connection types give
        /// null.
        /// </summary>
        private static string? GetWuFileRepositoryDirectoryPattern(IDevice device)
        {
            ushort devicePid = device.Model.GetPid();
            ILogger<SoftwareUpdater> logger = LogFactory.CreateLogger<SoftwareUpdater>();
            if (device.Manufacturer != Manufacturer.Obrotec || devicePid == 0)
            {
                logger.LogWarning(
                    "Could not get WU repository path for {Manufacturer} {DeviceModel}. Invalid PID: {DevicePid} or unknown manufacturer.",
                    device.Manufacturer,
                    device.Model,
                    devicePid);
                return null;
            }

            switch (device.ConnectionType)
            {
                case ConnectionType.IP:
                    return $"obrotec_fw_swd_{devicePid:x4}.inf_*";
                case ConnectionType.Usb:
                    return $"obrotec_fw_usb_{devicePid:x4}.inf_*";
                default:
                    logger.LogWarning(
                        "Could not get WU repository path for {Manufacturer} {DeviceModel}. Unexpected ConnectionType: {ConnectionType}.",
                        device.Manufacturer,
                        device.Model,
                        device.ConnectionType);
                    return null;
            }
        }

        /// <summary>
        /// True when the value ends with any given suffix, ignoring case; for example, "FW.INF"
        /// matches ".inf".
        /// </summary>
        private static bool EndsWithCaseInsensitive(string value, params string[] endsWith)
        {
            return endsWith.Any(s => value.EndsWith(s, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Labels a local firmware path by which known folder it starts with. Prefixes are tested
        /// in order and the first match wins; paths outside all three folders are Custom.
        /// </summary>
        private static FileSource GetLocalFirmwareSource(string filePath)
        {
            if (filePath.StartsWith(ProgramFilePaths.GetObrotecProgramFilesFolder(), StringComparison.InvariantCultureIgnoreCase))
            {
                return FileSource.ProgramFiles;
            }

            if (filePath.StartsWith(ProgramDataPaths.GetObrotecProgramDataFolder(), StringComparison.InvariantCultureIgnoreCase))
            {
                return FileSource.ProgramData;
            }

            if (filePath.StartsWith(ProgramFilePaths.GetWuFileRepositoryFolder(), StringComparison.InvariantCultureIgnoreCase))
            {
                return FileSource.WindowsUpdate;
            }

            return FileSource.Custom;
        }

        /// <summary>
        /// Remote lookup is off when SoftwareUpdateChannel is None; the query itself uses
        /// FirmwareUpdateChannel. Only a version strictly greater than the threshold is downloaded,
        /// and a failed query is logged and gives null.
        /// </summary>
        private async Task<FirmwarePathInfo?> GetMostRecentRemoteFirmware(IDevice device,
            FirmwareVersion greaterThan,
            Dictionary<string, string> hostMetadata,
            CancellationToken ct)
        {
            if (Config.SoftwareUpdateChannel == SoftwareUpdateChannel.None)
            {
                _logger.LogDebug("Remote device firmware channel is disabled.");
                return null;
            }

            Result<RemoteFirmwareInfo> latestVersion = await device.FirmwareChecker.GetLatestRemoteVersion(Config.FirmwareUpdateChannel, hostMetadata, ct);
            if (latestVersion.IsSuccess)
            {
                _logger.LogDebug(
                    "The latest remote {DeviceModel} firmware on the '{SoftwareChannel}' channel is version {FirmwareVersion}.",
                    device.Model,
                    Config.FirmwareUpdateChannel,
                    latestVersion.Value.FirmwareVersion);
                if (latestVersion.Value.FirmwareVersion > greaterThan)
                {
                    return await DownloadFirmware(device.ConnectionType, latestVersion.Value, ct);
                }
            }
            else
            {
                _logger.LogWarning(
                    "Failed to get remote firmware info. {StatusCode}: {StatusMessage}",
                    latestVersion.StatusCode,
                    latestVersion.Message);
            }

            return null;
        }

        /// <summary>
        /// Streams the firmware body into a new temp file and returns its path with the
        /// ReleaseServer source, which marks it for deletion after the firmware pass. An HTTP
        /// error, an exception or cancellation gives null.
        /// </summary>
        private async Task<FirmwarePathInfo?> DownloadFirmware(ConnectionType connectionType,
            RemoteFirmwareInfo firmwareInfo,
            CancellationToken ct)
        {
            FirmwarePathInfo? pathInfo = null;
            try
            {
                using HttpClient httpClient = _httpClientFactory.CreateClient();
                _logger.LogDebug("Downloading Obrotec {DeviceModel} ({ConnectionType}) firmware.",
                    firmwareInfo.Model, connectionType);
                using HttpResponseMessage response = await httpClient.GetAsync(firmwareInfo.DownloadUrl,
                    HttpCompletionOption.ResponseHeadersRead, ct);
                if (response.IsSuccessStatusCode)
                {
                    await using Stream httpContentStream = await response.Content.ReadAsStreamAsync(ct);

                    // Path.GetTempFileName creates an empty file, which is then overwritten;
                    // pathInfo is set before copying so the cleanup below can remove a partially
                    // written file.
                    pathInfo =
                        new FirmwarePathInfo(firmwareInfo.FirmwareVersion, Path.GetTempFileName(), FileSource.ReleaseServer);
                    await using FileStream outputStream = System.IO.File.Open(pathInfo.FilePath, FileMode.Create);
                    await httpContentStream.CopyToAsync(outputStream, ct);
                    return pathInfo;
                }

                _logger.LogWarning(
                    "Firmware download from '{Url}' failed. HTTP status: {HttpStatus}.",
                    firmwareInfo.DownloadUrl,
                    response.StatusCode);
            }
            catch (OperationCanceledException) { }
            catch (Exception e)
            {
                _logger.LogWarning(
                    "Firmware download from '{Url}' failed. {ErrorType}: {ErrorMessage}",
                    firmwareInfo.DownloadUrl,
                    e.GetType().Name,
                    e.Message);
            }

            // Reached only on failure. pathInfo is still null when no temp file was created, for
            // example on a non-success status, and then nothing is deleted.
            SafeDeleteFile(pathInfo?.FilePath);
            return null;
        }

        /// <summary>
        /// Deletes the file if a path is given. Null is ignored and any exception is swallowed, so
        /// cleanup cannot interrupt the update pass.
        /// </summary>
        private static void SafeDeleteFile(string? path)
        {
            try
            {
                if (path != null)
                {
                    System.IO.File.Delete(path);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Re-checks the stream state, since streaming may have started during the earlier awaits.
        /// It then requires a readable current version strictly below the new one; equal or higher
        /// versions are skipped.
        /// </summary>
        private async Task<bool> ShouldUpdateDevice(IDevice candidate, FirmwareVersion newFirmwareVersion, CancellationToken ct)
        {
            if (SkipUpdateWhenStreaming(candidate))
            {
                return false;
            }

            Result<FirmwareVersion> currentFirmwareVersion = await candidate.GetFirmwareVersion(ct);
            if (!currentFirmwareVersion.IsSuccess)
            {
                _logger.LogWarning(
                    "Not updating {Manufacturer} {DeviceModel} (ID={DeviceId}). {ErrorType}: {ErrorMessage}",
                    candidate.Manufacturer,
                    candidate.Model,
                    candidate.Id,
                    currentFirmwareVersion.StatusCode,
                    currentFirmwareVersion.Message);
                return false;
            }

            if (currentFirmwareVersion.Value >= newFirmwareVersion)
            {
                _logger.LogInformation(
                    "Not updating {Manufacturer} {DeviceModel} (ID={DeviceId}), the current version '{FirmwareVersion}' is the latest.",
                    candidate.Manufacturer, candidate.Model, candidate.Id, currentFirmwareVersion.Value);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the Started stream state blocks an update; it is logged at information level.
        /// </summary>
        private bool SkipUpdateWhenStreaming(IDevice candidate)
        {
            if (_cameraManager.GetStreamState(candidate.Id) == CameraStreamState.Started)
            {
                _logger.LogInformation(
                    "Not updating {Manufacturer} {DeviceModel} (ID={DeviceId}), the device is currently streaming.",
                    candidate.Manufacturer, candidate.Model, candidate.Id);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Installs the firmware and reports FirmwareChanged or FirmwareChangeFailed to telemetry.
        /// It then runs a feature update on the refreshed device object when feature updates are
        /// enabled, even if the install failed. Every exception is logged and reported as a
        /// failure, so the caller's loop continues with the next device.
        /// </summary>
        private async Task DeviceFirmwareAndFeatureUpdate(IDevice device, FirmwarePathInfo firmware, CancellationToken ct)
        {
            _logger.LogInformation(
                "Updating {Manufacturer} {DeviceModel} (ID={DeviceId}) to version {FirmwareVersion} (source={FirmwareSource}).",
                device.Manufacturer,
                device.Model,
                device.Id,
                firmware.Version,
                firmware.Source);

            FirmwareVersion? fromVersion = null;
            try
            {
                // GetValueOrThrow throws when the version cannot be read, so the install never
                // starts and the failure telemetry carries a null fromVersion.
                fromVersion = (await device.GetFirmwareVersion(ct)).GetValueOrThrow();
                IFirmwareUpgrader firmwareUpgrader = await device.GetFirmwareUpgrader(firmware.FilePath, ct);
                Result firmwareResult = await firmwareUpgrader.Execute(ct);
                if (firmwareResult.IsSuccess)
                {
                    _telemetryHandler.Handle(FirmwareChanged.Create(device, fromVersion, firmware.Version));
                }
                else
                {
                    _telemetryHandler.Handle(FirmwareChangeFailed
                        .Create(device, fromVersion, firmware.Version, firmwareResult.Message));
                }

                // Get an updated device object with the new firmware version.
                IDevice? deviceWithNewFirmware = _sdk.GetMonitoredDevices().GetValueOrDefault(device.Id);
                // If the device is no longer monitored after the install, no feature update is
                // attempted.
                if (deviceWithNewFirmware == null)
                {
                    _logger.LogWarning(
                        "{Manufacturer} {DeviceModel} device not found after firmware update completion (ID={DeviceId}).",
                        device.Manufacturer,
                        device.Model,
                        device.Id);
                    return;
                }

                if (Config.FeatureUpdateEnabled)
                {
                    var caClient = new CaClient(
                        null,
                        Config.CertificateAuthorityUrl,
                        [Config.CertificateAuthorityAlternateUrl]);

                    await DeviceFeatureUpdate(_logger, _telemetryHandler, caClient, deviceWithNewFirmware, ct);
                }
            }
            catch (Exception e)
            {
                ILogger<SoftwareUpdater> logger = LogFactory.CreateLogger<SoftwareUpdater>();
                ErrorHandler.LogException(logger, e, "DeviceFirmwareUpdate");
                _telemetryHandler.Handle(FirmwareChangeFailed.Create(device, fromVersion, firmware.Version,
                    e.GetType().Name + ": " + e.Message));
            }
        }

        /// <summary>
        /// Looks up the option certificates registered for the device serial at the certificate
        /// authority and adds every option the device lacks. It then applies the configured
        /// toggles. A blank serial returns without a log entry, and any exception is logged and
        /// swallowed.
        /// </summary>
        private static async Task DeviceFeatureUpdate(ILogger logger,
            IEventTelemetryHandler telemetryHandler,
            CaClient caClient,
            IDevice device,
            CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(device.Serial))
            {
                return;
            }

            try
            {
                IOptionCertificatesResult optionCertificatesResult =
                    await caClient.GetOptionCertificates(device.Serial, ct);

                if (optionCertificatesResult.Certificates.Any())
                {
                    logger.LogInformation(
                        "The following features are registered for {Manufacturer} {DeviceModel} (ID={DeviceId}, SN={SerialNumber}): \"{Features}\".",
                        device.Manufacturer,
                        device.Model,
                        device.Id,
                        device.Serial,
                        string.Join(", ", optionCertificatesResult.Certificates.Select(o => o.Option)));
                }
                else
                {
                    logger.LogInformation(
                        "No feature options found for {Manufacturer} {DeviceModel} (ID={DeviceId}, SN={SerialNumber}).",
                        device.Manufacturer,
                        device.Model,
                        device.Id,
                        device.Serial);
                    // With no certificates, the method returns before ApplyDeviceFeatureToggles,
                    // so toggles are applied only to devices that have at least one certificate.
                    return;
                }

                // Certificates without data or with a blank option name are dropped, since both
                // are needed to build a FeatureOption.
                IEnumerable<FeatureOption> registeredFeatures = optionCertificatesResult.Certificates
                    .Where(o => o.Data != null && !string.IsNullOrWhiteSpace(o.Option))
                    .Select(o => new FeatureOption(o.Option, o.Data!));

                HashSet<string> currentFeatures = await GetCurrentFeatureNames(device, ct);
                // Names are compared ignoring case; currentFeatures is already lowercase. The
                // query is deferred and is evaluated once by Any and again by the foreach.
                IEnumerable<FeatureOption> missingFeatures =
                    registeredFeatures.Where(f => !currentFeatures.Contains(f.Name, StringComparer.InvariantCultureIgnoreCase));

                if (!missingFeatures.Any())
                {
                    logger.LogDebug(
                        "Feature options for {Manufacturer} {DeviceModel} (ID={DeviceId}) are up-to-date.",
                        device.Manufacturer,
                        device.Model,
                        device.Id);
                }
                else
                {
                    // Each feature is applied separately; ApplyDeviceFeature catches its own
                    // errors, so one failed feature does not stop the rest.
                    foreach (FeatureOption feature in missingFeatures)
                    {
                        await ApplyDeviceFeature(logger, telemetryHandler, device, feature, ct);
                    }
                }

                await ApplyDeviceFeatureToggles(logger, device, ct);
            }
            catch (Exception e)
            {
                ErrorHandler.LogException(logger, e, nameof(DeviceFeatureUpdate));
            }
        }

        /// <summary>
        /// Returns the device's feature names in lowercase. If the device query fails, the set is
        /// empty, so every registered feature is treated as missing and applied again.
        /// </summary>
        private static async Task<HashSet<string>> GetCurrentFeatureNames(IDevice device, CancellationToken ct)
        {
            Result<IList<FeatureOption>> deviceFeatureOptions = await device.GetFeatureOptions(ct);
            if (!deviceFeatureOptions.IsSuccess)
            {
                return [];
            }

            HashSet<string> currentFeatures = [];
            foreach (string feature in deviceFeatureOptions.Value.Select(o => o.Name.ToLowerInvariant()))
            {
                currentFeatures.Add(feature);
            }

            return currentFeatures;
        }

        /// <summary>
        /// Adds one feature option and reports FeatureApplied or FeatureApplyFailed to telemetry.
        /// When the firmware version cannot be read, the add is skipped and the failure is reported
        /// with a null version. No exception leaves this method.
        /// </summary>
        private static async Task ApplyDeviceFeature(ILogger logger, IEventTelemetryHandler telemetryHandler, IDevice device,
            FeatureOption feature, CancellationToken ct)
        {
            FirmwareVersion? firmwareVersion = null;
            try
            {
                firmwareVersion = (await device.GetFirmwareVersion(ct)).GetValueOrThrow();
                Result deviceStatus = await device.AddFeatureOption(feature, ct);
                if (deviceStatus.IsSuccess)
                {
                    logger.LogInformation(
                        "Successfully applied feature \"{Feature}\" on {Manufacturer} {DeviceModel} (ID={DeviceId}).",
                        feature.Name, device.Manufacturer, device.Model, device.Id);
                    telemetryHandler.Handle(FeatureApplied.Create(device, firmwareVersion, feature.Name));
                }
                else
                {
                    logger.LogWarning(
                        "Failed to apply feature \"{Feature}\" on {Manufacturer} {DeviceModel} (ID={DeviceId}). Status: {DeviceStatus}",
                        feature.Name, device.Manufacturer, device.Model, device.Id, deviceStatus.Message);

                    telemetryHandler.Handle(FeatureApplyFailed.Create(device, firmwareVersion, feature.Name,
                        deviceStatus.Message));
                }
            }
            catch (Exception e)
            {
                logger.LogWarning(
                    "Failed to apply feature option \"{Feature}\" to {Manufacturer} {DeviceModel} (ID={DeviceId}). {ExeptionType}: {ErrorMessage}",
                    feature.Name, device.Manufacturer, device.Model, device.Id, e.GetType().Name, e.Message);
                telemetryHandler.Handle(FeatureApplyFailed.Create(device, firmwareVersion, feature.Name,
                    e.GetType().Name + ": " + e.Message));
            }
        }

        /// <summary>
        /// Sets the framing mode for each configured toggle, in the order from
        /// Config.OrderedListOfFlags. A failed result is logged and the next toggle is tried, but
        /// an exception stops the remaining toggles. A blank serial skips all toggles with a
        /// warning.
        /// </summary>
        public static async Task ApplyDeviceFeatureToggles(ILogger logger, IDevice device, CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(device.Serial))
            {
                logger.LogWarning(
                    "Serial number not found for device {Manufacturer} {DeviceModel} (ID={DeviceId}).",
                    device.Manufacturer,
                    device.Model,
                    device.Id);
                return;
            }

            try
            {
                foreach (CameraFeatureToggle toggle in Config.OrderedListOfFlags(Config.FeatureToggles))
                {
                    FramingMode framingMode = toggle.ToFramingValue();
                    Result result = await device.SetFramingMode(framingMode, ct);
                    if (result.IsSuccess)
                    {
                        logger.LogDebug(
                            "Successfully toggled {Toggle} for {Manufacturer} {DeviceModel} (ID={DeviceId}).",
                            toggle,
                            device.Manufacturer,
                            device.Model,
                            device.Id);
                    }
                    else
                    {
                        logger.LogWarning(
                            "Failed to toggle {Toggle} for {Manufacturer} {DeviceModel} (ID={DeviceId}). Status: {DeviceStatus}",
                            toggle, device.Manufacturer, device.Model, device.Id, result.Message);
                    }
                }
            }
            catch (Exception e)
            {
                logger.LogWarning(
                    "Failed to toggle features for {Manufacturer} {DeviceModel} (ID={DeviceId}). {ErrorType}: {ErrorMessage}",
                    device.Manufacturer,
                    device.Model,
                    device.Id,
                    e.GetType().Name,
                    e.Message);
            }
        }
    }
}
