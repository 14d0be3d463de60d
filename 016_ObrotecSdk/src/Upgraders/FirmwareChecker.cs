/*
 * Reads firmware versions from local update files and asks a remote firmware API for the newest
 * release, for one connection type and device model fixed at construction. Local look-ups pick a
 * reader by connection type: CPIO for IP and HPK for USB. When several files are given, the
 * highest version among those that read cleanly is kept. Remote look-ups map the model to a
 * firmware target, add host details to the caller's metadata and call the Refit API. The response
 * then becomes a version and download URL chosen by connection type. Most failures come back as
 * Result values rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Obrotec.AppHostId;
using Obrotec.Device.Model;
using Obrotec.Sdk.Gateways;
using Obrotec.Sdk.Models;
using Obrotec.Sdk.Upgraders.Ip.Cpio;
using Obrotec.Sdk.Upgraders.Usb.Hpk;
using Obrotec.Logging;
using Microsoft.Extensions.Logging;
using Refit;
using Semver;

namespace Obrotec.Sdk.Upgraders;

public class FirmwareChecker : IFirmwareChecker
{
    private readonly ILogger<FirmwareChecker> _logger;
    private readonly IFirmwareApi _api;
    private readonly ConnectionType _connection;
    private readonly DeviceModel _model;
    /// <summary>
    /// Shared by every instance and by the default constructor; the serializer uses the
    /// source-generated FirmwareApiJsonContext options to read API responses.
    /// </summary>
    internal static readonly RefitSettings RefitSettings = new RefitSettings {
        ContentSerializer = new SystemTextJsonContentSerializer(FirmwareApiJsonContext.Default.Options),
    };

    /// <summary>
    /// Name of the setting (an environment variable) that holds the firmware API's base URL. No
    /// file names the URL; without the setting, remote look-ups fail and local ones still work.
    /// </summary>
    public const string FirmwareApiUrlSetting = "OBROTEC_FIRMWARE_API_URL";

    /// <summary>
    /// Builds the Refit client from an HttpClient whose base address comes from the environment
    /// setting, then delegates to the full constructor without a logger factory.
    /// </summary>
    internal FirmwareChecker(ConnectionType connection, DeviceModel model)
        : this(connection, model, RestService.For<IFirmwareApi>(CreateFirmwareApiHttpClient(), RefitSettings))
    {
    }

    /// <summary>
    /// A missing or whitespace-only setting yields a client with no BaseAddress, so relative API
    /// requests fail and are reported by GetLatestRemoteVersion.
    /// </summary>
    private static HttpClient CreateFirmwareApiHttpClient()
    {
        var baseUrl = Environment.GetEnvironmentVariable(FirmwareApiUrlSetting) ?? string.Empty;
        return string.IsNullOrWhiteSpace(baseUrl) ? new HttpClient() : new HttpClient { BaseAddress = new Uri(baseUrl) };
    }

    internal FirmwareChecker(ConnectionType connection, DeviceModel model, IFirmwareApi api, ILoggerFactory? loggerFactory = null)
    {
        _api = api;
        _connection = connection;
        _model = model;
        
        // When a factory is supplied it is handed to the static LogFactory before the logger is
        // created; otherwise LogFactory is used as it stands.
        if (loggerFactory != null) LogFactory.Initialize(loggerFactory);
        _logger = LogFactory.CreateLogger<FirmwareChecker>();
    }

    /// <summary>
    /// Reads the firmware version from a file.
    /// </summary>
    /// <param name="filePath">Path to the firmware file. Either a CPIO-file for IP devices, or a HPK-file for USB devices.</param>
    public async Task<Result<FirmwareVersion>> GetVersion(string filePath, CancellationToken ct = default)
    {
        // Connection types other than IP and Usb return NotSupported without touching the file.
        return _connection switch {
            ConnectionType.IP => await GetVersionForIpDevice(filePath, ct).ConfigureAwait(false),
            ConnectionType.Usb => await GetVersionForUsbDevice(filePath, ct).ConfigureAwait(false),
            _ => Result<FirmwareVersion>.NotSupported($"Unexpected connection type '{_connection}'.")
        };
    }

    internal static Task<Result<FirmwareVersion>> GetVersionForIpDevice(string cpioFilePath, CancellationToken ct = default)
    {
        try {
            // The reader is initialized before the version is read; a null version means the file
            // opened but held no parsable version.
            var cpio = new CpioReader(cpioFilePath);
            cpio.Initialize();

            var version = cpio.GetFirmwareVersion();
            return version == null
                ? Task.FromResult(Result<FirmwareVersion>.InternalError("Failed to read or parse firmware version info."))
                : Task.FromResult(Result<FirmwareVersion>.Success(version));
        }
        catch(Exception ex) {
            // Any exception from opening or parsing the file becomes an InternalError result
            // instead of propagating. The work is synchronous and is wrapped in a completed task.
            return Task.FromResult(Result<FirmwareVersion>.InternalError(ex));
        }
    }

    internal static Task<Result<FirmwareVersion>> GetVersionForUsbDevice(string hpkFilePath, CancellationToken ct = default)
    {
        try {
            var hpkInspectionResult = HpkReader.Verify(hpkFilePath);
            // The version is trusted only when verification reports Valid; any other outcome is
            // named in the error message, and the version is not read.
            if (hpkInspectionResult.Result != HpkVerificationResult.Valid) return Task.FromResult(Result<FirmwareVersion>.InternalError($"Failed to verify firmware file: {hpkInspectionResult.Result}."));

            return hpkInspectionResult.Version == null
                ? Task.FromResult(Result<FirmwareVersion>.InternalError("Failed to read or parse firmware version info."))
                : Task.FromResult(Result<FirmwareVersion>.Success(hpkInspectionResult.Version));
        }
        catch(Exception ex) {
            return Task.FromResult(Result<FirmwareVersion>.InternalError(ex));
        }
    }

    /// <summary>
    /// An Unknown model is rejected up front. Otherwise the instance GetVersion is passed as the
    /// reader, so each file is read according to this checker's connection type.
    /// </summary>
    public Task<Result<LocalFirmwareInfo>> GetLatestLocalVersion(IEnumerable<string> filePaths, CancellationToken ct = default)
        => _model == DeviceModel.Unknown
            ? Task.FromResult(Result<LocalFirmwareInfo>.NotSupported($"Device model '{_model}' not supported."))
            : GetLatestLocalVersion(_connection, _model, filePaths, GetVersion, ct);

    internal static async Task<Result<LocalFirmwareInfo>> GetLatestLocalVersion(ConnectionType connection, DeviceModel model, IEnumerable<string> firmwarePaths, Func<string, CancellationToken, Task<Result<FirmwareVersion>>> getVersion, CancellationToken ct = default)
    {
        // Blank paths are dropped and exact duplicates are removed before any file is read. For
        // example, ["a.hpk", "", "a.hpk", "b.hpk"] leads to two reads. If a.hpk fails, b.hpk's
        // info is returned; if both fail, the result is null.
        var latest = await System.Linq.AsyncEnumerable.ToAsyncEnumerable(firmwarePaths.Where(path => !string.IsNullOrWhiteSpace(path)).Distinct(StringComparer.InvariantCulture))
            .Select(async (path, d) => {
                var version = await getVersion(path, d).ConfigureAwait(false);
                return ToFirmwareInfo(connection, model, path, version);
            })
            .Where(v => v != null)
            .MaxByAsync(v => v!.FirmwareVersion, null, ct)
            .ConfigureAwait(false);

        return latest == null ? Result<LocalFirmwareInfo>.Unavailable("No valid firmware files found") : Result<LocalFirmwareInfo>.Success(latest);

        static LocalFirmwareInfo? ToFirmwareInfo(ConnectionType connection, DeviceModel model, string path, Result<FirmwareVersion> version)
        {
            // A failed read is dropped instead of failing the whole search, so a single bad file
            // never hides valid ones.
            if (!version.IsSuccess) return null;
            return new LocalFirmwareInfo(connection, model, version.Value, path);
        }
    }

    public async Task<Result<RemoteFirmwareInfo>> GetLatestRemoteVersion(FirmwareChannel channel, Dictionary<string, string> metadata, CancellationToken ct = default)
    {
        var target = GetFirmwareTarget(_model);
        // Models without a firmware target, such as the mic or compute units, never reach the API.
        if (!target.HasValue) return Result<RemoteFirmwareInfo>.NotSupported($"Device model '{_model}' not supported.");

        try {
            // Create a copy of the supplied metadata, to avoid any side-effects of the mutable add methods
            var metadataCopy = new Dictionary<string, string>(metadata);

            // TryAdd is used throughout, so keys the caller already supplied win over the host
            // defaults.
            TryAddDefaultHostMetadata(metadataCopy);
                
            var response = await _api.GetLatestFirmware(target.Value, channel, metadataCopy, ct).ConfigureAwait(false);
            // Logged after the call so the request message, and with it the final request URI, is
            // available.
            _logger.LogDebug("Getting latest version for {Model} (target='{Target}') from {Channel} channel. URL: '{RequestUri}'.",
                _model, target.Value, channel, response.RequestMessage?.RequestUri);
            // A request that got no response carries its error instead of throwing it.
            if (response.HasRequestError(out var requestError)) throw requestError;
            // A non-success HTTP status throws here and is turned into Unavailable by the
            // ApiException handler below.
            await response.EnsureSuccessfulAsync().ConfigureAwait(false);
            
            var remoteFirmwareInfo = GetRemoteFirmwareInfo(response.Content);
            return remoteFirmwareInfo == null
                ? Result<RemoteFirmwareInfo>.Unavailable($"Firmware URL not set for '{target.Value}' on the {channel} channel.")
                : Result<RemoteFirmwareInfo>.Success(remoteFirmwareInfo);
        }
        catch (ApiRequestException api) { 
            return Result<RemoteFirmwareInfo>.Unavailable(api.Message ?? "");
        }
        catch (ApiException apiEx) { 
            return Result<RemoteFirmwareInfo>.Unavailable($"{apiEx.StatusCode}: {apiEx.Message}");
        }
        catch (HttpRequestException hrEx) {
            // Status codes are missing when no response arrived; in that case the exception type
            // name takes their place.
            return Result<RemoteFirmwareInfo>.Unavailable($"{hrEx.StatusCode?.ToString() ?? hrEx.GetType().Name}: {hrEx.Message}");
        }
        catch(Exception ex) when (ex is not ArgumentException) {
            return Result<RemoteFirmwareInfo>.InternalError(ex);
        }
    }

    internal static void TryAddDefaultHostMetadata(Dictionary<string, string> metadata)
    {
        metadata.TryAdd("osPlatform", Environment.OSVersion.Platform.ToString());
        metadata.TryAdd("osVersion", Environment.OSVersion.Version.ToString());

        // These values are only available for Windows
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
            metadata.TryAdd("hostManufacturer", HostInformation.GetManufacturer());
            metadata.TryAdd("hostModel", HostInformation.GetModel());
        }
        
        // The entry assembly is consulted only when at least one of the two host-application keys
        // is missing. TryAdd keeps whichever of them the caller gave.
        if (!metadata.ContainsKey("hostApplication") || !metadata.ContainsKey("hostApplicationVersion")) {
            // Attempt to retrieve the name and version of the "main" hosting application (likely the one calling us)
            var entryAssemblyName = Assembly.GetEntryAssembly()?.GetName();
            // Without an entry assembly the method returns here, so hostId is not added in that
            // case.
            if (entryAssemblyName == null) return;
            if (entryAssemblyName.Name != null) metadata.TryAdd("hostApplication", entryAssemblyName.Name);
            if (entryAssemblyName.Version != null) metadata.TryAdd("hostApplicationVersion", entryAssemblyName.Version.ToString());
        }

        metadata.TryAdd("hostId", HostIdResolver.GetHostId());
    }

    /// <summary>
    /// Several models share a target: IQ and IQwithMic map to IQ, and C1MTR and C1 map to C1.
    /// Models mapped to null are reported as not supported.
    /// </summary>
    private static FirmwareTarget? GetFirmwareTarget(DeviceModel model) => model switch {
        DeviceModel.L1 => FirmwareTarget.L1,
        DeviceModel.S1 => FirmwareTarget.S1,
        DeviceModel.IQ or DeviceModel.IQwithMic => FirmwareTarget.IQ,
        DeviceModel.Canvas => FirmwareTarget.Canvas,
        DeviceModel.Crew => FirmwareTarget.Crew,
        DeviceModel.UsbAdapter => FirmwareTarget.UsbAdapter,
        DeviceModel.C1MTR => FirmwareTarget.C1,
        DeviceModel.C1 => FirmwareTarget.C1,
        DeviceModel.L1_MicUnit => null,
        DeviceModel.L1_ComputeUnit => null,
        DeviceModel.SpeakerS => null,
        DeviceModel.RemoteS => null,
        _ => null
    };

    private RemoteFirmwareInfo? GetRemoteFirmwareInfo(FirmwareInfoResponse? response)
    {
        // IP devices download from Url and all other connection types from Url_Hpk. Either a
        // missing response or a missing URL for the connection type yields null, which the caller
        // reports as Unavailable.
        var url = _connection == ConnectionType.IP ? response?.Url : response?.Url_Hpk;
        if (response == null || url == null) return null;

        var firmwareVersion = GetRemoteFirmwareVersion(response);
        return firmwareVersion == null ? null : new RemoteFirmwareInfo(_connection, _model, firmwareVersion, url);
    }

    private FirmwareVersion? GetRemoteFirmwareVersion(FirmwareInfoResponse response)
    {
        // A missing or unparsable Version leaves version null instead of throwing.
        SemVersion.TryParse(response.Version, SemVersionStyles.Any, out SemVersion version);

        if (_connection == ConnectionType.IP) {
            return version == null ? null! : new FirmwareVersion(version);
        }
        if (_connection == ConnectionType.Usb) {
            // The 'Version' value is prepended to the filename for USB update files ('version-device_filename.hpk').
            // The 'Smartbase_Version value is _not_ prepended to the filename, nor referenced in the Content-Disposition header, so the filename can't inform us either.
            SemVersion.TryParse(response.Smartbase_Version, SemVersionStyles.Any, out SemVersion smartbaseVersion);

            // Discard models that can't determine either firmware version
            if (version == null && smartbaseVersion == null)
                return null;

            // For USB, Smartbase_Version takes the first position when it parses. For example,
            // Version "1.2.3" with no Smartbase_Version gives FirmwareVersion(1.2.3).
            // Smartbase_Version "4.0.0" with an unparsable Version gives FirmwareVersion(4.0.0,
            // null).
            if (smartbaseVersion == null) return new FirmwareVersion(version!);

            return new FirmwareVersion(smartbaseVersion, version);
        }

        throw new NotImplementedException($"{nameof(ConnectionType)}.{_connection} not supported.");
    }
}
