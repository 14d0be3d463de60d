/*
 * Applies setting changes and firmware operations to one product through the remote module. Each
 * setter for RightSight, anti-flicker, BLE, display brightness and audio gives MutateAsync a
 * capability test, a request builder and an error selector. MutateAsync holds the product's lock,
 * sends the request, waits briefly for a change event and then returns the refreshed product.
 * Firmware start and scheduling take the same per-product lock themselves and refuse to set
 * anything while the product is in use. The scheduling path also writes the returned schedule back
 * into the cache. Firmware reads take no lock and fail when the response carries errors.
 */
using Garlanix.Proto;
using Microsoft.Extensions.Logging;

namespace CydaRix.WindowsMtrService.Domain.GarlanixSyncLocal;

public sealed partial class GarlanixSyncLocalService
{
    /// <inheritdoc/>
    public Task<GarlanixSyncProductInfo> SetRightSightAsync(string productUuid, bool enabled, string? mode, CancellationToken ct)
    {
        // The capability test runs on the product read inside the lock. A product whose cached
        // RightSight is null gets an unsupported error before any request is built.
        return MutateAsync(productUuid, "rightsight", p => p.RightSight is not null, async (product, token) =>
        {
            // This runs before the request, so an unsupported-OS or update-required status stops
            // the change without contacting the device.
            EnsureRightSightUsable(product);
            // A blank mode falls back to the cached RightSight mode, and Dynamic is used only when
            // the cache has none. A given mode such as "dynamic" matches Dynamic ignoring case. An
            // unrecognised mode, whether passed in or cached, throws a conflict.
            return await RequestAsync(new Garlanix.Proto.Request
            {
                VideoSettingsRequest = new VideoSettingsRequest
                {
                    SetRightSightConfigurationRequest = new SetRightSightConfigurationRequest
                    {
                        ProductUuid = productUuid,
                        ProductModel = GarlanixSyncMapper.ParseModel(product.Model),
                        Enabled = enabled,
                        Mode = ParseEnum(string.IsNullOrWhiteSpace(mode) ? product.RightSight?.Mode : mode, RightSightConfiguration.Types.Mode.Dynamic),
                    },
                },
            }, token).ConfigureAwait(false);
        }, response => response.VideoSettingsResponse.SetRightSightConfigurationResponse.Errors,
        "set RightSight", ct);
    }

    /// <summary>
    /// Only this setter passes verifyVideoAcceptance. After the acknowledged request, MutateAsync
    /// compares the refreshed VideoSettings error code and time with those captured before sending,
    /// and raises a newly appeared code as a remote error.
    /// </summary>
    public Task<GarlanixSyncProductInfo> SetAntiFlickerAsync(string productUuid, string? mode, CancellationToken ct)
    {
        return MutateAsync(productUuid, "anti-flicker", p => p.VideoSettings is not null, async (product, token) =>
        {
            // RequireEnum rejects a blank mode with the list of valid names, so unlike RightSight
            // there is no fallback to the current value. It runs inside the lambda, after the lock
            // is taken and the capability check has passed.
            return await RequestAsync(new Garlanix.Proto.Request
            {
                VideoSettingsRequest = new VideoSettingsRequest
                {
                    SetAntiFlickerConfigurationRequest = new SetAntiFlickerConfigurationRequest
                    {
                        ProductUuid = productUuid,
                        ProductModel = GarlanixSyncMapper.ParseModel(product.Model),
                        AntiFlickerMode = RequireEnum<VideoSettingsConfiguration.Types.AntiFlickerMode>(mode, "mode"),
                    },
                },
            }, token).ConfigureAwait(false);
        }, response => response.VideoSettingsResponse.SetAntiFlickerConfigurationResponse.Errors,
        "set anti-flicker", ct, verifyVideoAcceptance: true);
    }

    public Task<GarlanixSyncProductInfo> SetBleAsync(string productUuid, string? mode, CancellationToken ct)
    {
        // The call is supported only when the cached product reports BLE settings. The mode is
        // mandatory, as it is for anti-flicker.
        return MutateAsync(productUuid, "ble", p => p.Ble is not null, async (product, token) =>
        {
            return await RequestAsync(new Garlanix.Proto.Request
            {
                BleSettingsRequest = new BleSettingsRequest
                {
                    SetBleConfigurationRequest = new SetBleConfigurationRequest
                    {
                        ProductUuid = productUuid,
                        ProductModel = GarlanixSyncMapper.ParseModel(product.Model),
                        BleMode = RequireEnum<BleConfiguration.Types.BleMode>(mode, "mode"),
                    },
                },
            }, token).ConfigureAwait(false);
        }, response => response.BleSettingsResponse.SetBleConfigurationResponse.Errors,
        "set BLE", ct);
    }

    /// <summary>
    /// deviceUuid may be omitted only when the product has exactly one display-capable device;
    /// otherwise ResolveDisplayDevice demands it.
    /// </summary>
    public Task<GarlanixSyncProductInfo> SetDisplayBrightnessAsync(string productUuid, string? deviceUuid, uint brightness, CancellationToken ct)
    {
        return MutateAsync(productUuid, "display", p => p.Devices.Any(d => d.Display is not null), async (product, token) =>
        {
            var device = ResolveDisplayDevice(product, deviceUuid);
            // This is non-null because ResolveDisplayDevice only returns devices whose Display is
            // set.
            var display = device.Display!;

            // Range-check against the cached snapshot so an out-of-range value is
            // rejected with a clear message instead of an opaque remote error.
            if (brightness < display.BrightnessMin || brightness > display.BrightnessMax)
            {
                // Both bounds are inclusive. With a cached range of 0-100, a value of 100 passes
                // and 101 is rejected here, before any request is sent.
                throw new GarlanixSyncConflictException(
                    $"Brightness {brightness} is outside the range {display.BrightnessMin}-{display.BrightnessMax} supported by device " +
                    $"'{Sanitize(device.Uuid)}'.");
            }

            // The request carries the resolved device's cached UUID rather than the caller's
            // string, so a match that differs only in letter case still sends the stored form.
            return await RequestAsync(new Garlanix.Proto.Request
            {
                DeviceSettingsRequest = new DeviceSettingsRequest
                {
                    SetDeviceDisplayConfigurationRequest = new SetDeviceDisplayConfigurationRequest
                    {
                        DeviceUuid = device.Uuid,
                        ProductModel = GarlanixSyncMapper.ParseModel(product.Model),
                        Brightness = brightness,
                    },
                },
            }, token).ConfigureAwait(false);
        }, response => response.DeviceSettingsResponse.SetDeviceDisplayConfigurationResponse.Errors,
        "set display brightness", ct);
    }

    public Task<GarlanixSyncProductInfo> SetAudioAsync(string productUuid, uint? speakerBoost, uint? noiseReduction, string? reverbMode, CancellationToken ct)
    {
        // This is validated before the lock is taken, so a call with nothing to change fails
        // without reading the product.
        if (speakerBoost is null && noiseReduction is null && string.IsNullOrWhiteSpace(reverbMode))
        {
            throw new GarlanixSyncConflictException(
                "At least one of speakerBoost, noiseReduction, or reverbMode must be supplied.");
        }

        return MutateAsync(productUuid, "audio", p => p.Devices.Any(d => d.Audio is not null), async (product, token) =>
        {
            // This fails when more than one audio-capable device exists, because the request below
            // carries only the product UUID.
            var device = ResolveAudioDevice(product);
            var current = device.Audio!;

            // Unspecified fields keep their current value.
            var settings = new AudioSettings
            {
                SpeakerBoost = speakerBoost ?? current.SpeakerBoost,
                NoiseReduction = noiseReduction ?? current.NoiseReduction,
                ReverbMode = string.IsNullOrWhiteSpace(reverbMode)
                    ? ParseEnum(current.ReverbMode, AudioSettings.Types.ReverbMode.Disabled)
                    : ParseEnum(reverbMode, AudioSettings.Types.ReverbMode.Disabled),
            };

            // For example, speakerBoost 3 with the other two values omitted sends a boost of 3
            // plus the cached noise reduction and reverb mode. A blank cached reverb mode becomes
            // Disabled.
            return await RequestAsync(new Garlanix.Proto.Request
            {
                DeviceSettingsRequest = new DeviceSettingsRequest
                {
                    AudioSettingRequest = new SetAudioSettingRequest
                    {
                        ProductUuid = productUuid,
                        ProductModel = GarlanixSyncMapper.ParseModel(product.Model),
                        AudioSettings = settings,
                    },
                },
            }, token).ConfigureAwait(false);
        }, response => response.DeviceSettingsResponse.AudioSettingResponse.Errors,
        "set audio settings", ct);
    }

    public async Task<GarlanixSyncLatestFirmware> GetLatestFirmwareAsync(string productUuid, CancellationToken ct)
    {
        // The product is read first so that an unknown UUID fails as not found, and so the
        // installed package version can be passed to the mapper next to the latest one.
        var product = await GetProductAsync(productUuid, ct).ConfigureAwait(false);
        var response = await RequestAsync(new Garlanix.Proto.Request
        {
            FirmwareRequest = new FirmwareRequest
            {
                GetLatestFirmwareByProductIdRequest = new GetLatestFirmwareByProductIdRequest { ProductUuid = productUuid },
            },
        }, ct).ConfigureAwait(false);

        var body = response.FirmwareResponse.GetLatestFirmwareByProductIdResponse;
        EnsureNoErrors(body.Errors, "read the latest firmware");
        return GarlanixSyncMapper.ToLatestFirmware(body, product.FirmwarePackageVersion);
    }

    public async Task<IReadOnlyList<GarlanixSyncFirmwareProgress>> GetFirmwareProgressAsync(CancellationToken ct)
    {
        // This takes no product argument and no lock. Every entry in the response's Updates list
        // is mapped to one progress object.
        var response = await RequestAsync(new Garlanix.Proto.Request
        {
            FirmwareRequest = new FirmwareRequest { GetFirmwareUpdateProgressRequest = new GetFirmwareUpdateProgressRequest() },
        }, ct).ConfigureAwait(false);

        var body = response.FirmwareResponse.GetFirmwareUpdateProgressResponse;
        EnsureNoErrors(body.Errors, "read firmware update progress");
        return body.Updates.Select(GarlanixSyncMapper.ToFirmwareProgress).ToList();
    }

    public async Task<GarlanixSyncFirmwareProgress> UpdateFirmwareAsync(string productUuid, string? firmwarePackageVersion, CancellationToken ct)
    {
        // This is the same gate used by MutateAsync and RebootProductAsync, so starting firmware
        // cannot interleave with a setting change or a reboot on this product.
        var gate = LockFor(productUuid);
        await gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            var product = await GetProductAsync(productUuid, ct).ConfigureAwait(false);
            // The in-use check uses the product read under the lock, so the decision reflects
            // state no older than the cache entry at that moment.
            EnsureNotInUse(product, "start a firmware update");

            // A null or empty version means "install the latest package".
            var response = await RequestAsync(new Garlanix.Proto.Request
            {
                FirmwareRequest = new FirmwareRequest
                {
                    UpdateFirmwareByIdRequest = new UpdateFirmwareByProductIdRequest
                    {
                        ProductUuid = productUuid,
                        FirmwarePackageVersion = firmwarePackageVersion ?? string.Empty,
                    },
                },
            }, ct).ConfigureAwait(false);

            var body = response.FirmwareResponse.UpdateFirmwareByIdResponse;
            EnsureNoErrors(body.Errors, "start the firmware update");
            _logger.LogInformation(
                "Started firmware update for Logitech product {ProductUuid} to version {Version}",
                Sanitize(productUuid), Sanitize(string.IsNullOrEmpty(firmwarePackageVersion) ? "latest" : firmwarePackageVersion));

            // When the response holds no update record, the caller still gets a progress object
            // carrying just the product UUID.
            return body.Update is null ? new GarlanixSyncFirmwareProgress { ProductUuid = productUuid } : GarlanixSyncMapper.ToFirmwareProgress(body.Update);
        }
        finally
        {
            gate.Release();
        }
    }

    public async Task<GarlanixSyncScheduledUpdate?> SetFirmwareScheduleAsync(
        string productUuid, DateTime? earliestUtc, DateTime? latestUtc, string? firmwarePackageVersion, CancellationToken ct)
    {
        // Both times null means clear the schedule. Exactly one null is rejected below rather than
        // treated as a clear.
        var clear = earliestUtc is null && latestUtc is null;

        if (!clear)
        {
            if (earliestUtc is null || latestUtc is null)
            {
                throw new GarlanixSyncConflictException("Both earliestUtc and latestUtc are required; omit both to clear the schedule.");
            }

            // Equal times are rejected too: an earliest and latest of 10:00 fails the same way as
            // a latest of 09:00.
            if (latestUtc <= earliestUtc)
            {
                throw new GarlanixSyncConflictException("latestUtc must be later than earliestUtc.");
            }

            // The time is compared with DateTime.UtcNow, so the argument is interpreted as UTC.
            // This check happens before the gate is awaited.
            if (earliestUtc <= DateTime.UtcNow)
            {
                throw new GarlanixSyncConflictException("earliestUtc must be in the future.");
            }
        }

        var gate = LockFor(productUuid);
        await gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            var product = await GetProductAsync(productUuid, ct).ConfigureAwait(false);
            if (!clear)
            {
                // Clearing is allowed while the product is in use; only setting a new schedule is
                // refused.
                EnsureNotInUse(product, "schedule a firmware update");
            }

            var request = new SetFirmwareUpdateScheduleRequest
            {
                ProductUuid = productUuid,
                ProductModel = GarlanixSyncMapper.ParseModel(product.Model),
            };
            // When clearing, ScheduledUpdate stays unset, and that absence is how this request
            // expresses the clear.
            if (!clear)
            {
                // IssuedTime is sent in Unix milliseconds, while EarliestTime and LatestTime are
                // sent in Unix seconds. Both window values are built with a zero offset.
                request.ScheduledUpdate = new ScheduledUpdate
                {
                    UpdatePackageVersion = firmwarePackageVersion ?? string.Empty,
                    IssuedTime = (ulong)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                    EarliestTime = (ulong)new DateTimeOffset(earliestUtc.Value, TimeSpan.Zero).ToUnixTimeSeconds(),
                    LatestTime = (ulong)new DateTimeOffset(latestUtc.Value, TimeSpan.Zero).ToUnixTimeSeconds(),
                };
            }

            var response = await RequestAsync(new Garlanix.Proto.Request
            {
                FirmwareRequest = new FirmwareRequest { SetFirmwareUpdateScheduleRequest = request },
            }, ct).ConfigureAwait(false);

            var body = response.FirmwareResponse.SetFirmwareUpdateScheduleResponse;
            EnsureNoErrors(body.Errors, clear ? "clear the firmware schedule" : "schedule the firmware update");
            var scheduled = GarlanixSyncMapper.ToScheduledUpdate(body.ScheduledUpdate);
            // Only a product already in the cache is updated. An uncached product is not inserted
            // with just its schedule known; the next read fetches it.
            if (_cache.TryGet(productUuid, out var cachedProduct, out _))
            {
                cachedProduct.ScheduledUpdate = scheduled;
                // The modified cached object is written back through Upsert with the Read source,
                // so readers of the cache see the new schedule without another request.
                _cache.Upsert(cachedProduct, CacheSource.Read);
            }

            return scheduled;
        }
        finally
        {
            gate.Release();
        }
    }
}
