/*
 * Declares async operations for local Sync products: listing and reading products, their
 * configuration, the room and the host, changing individual settings, rebooting, and checking,
 * starting or scheduling firmware updates. Per-product calls are keyed by a product UUID string,
 * and every async method takes a cancellation token. GetStatus is the only synchronous member, and
 * the setters hand back a GarlanixSyncProductInfo.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CydaRix.WindowsMtrService.Domain.GarlanixSyncLocal;

namespace CydaRix.WindowsMtrService.Domain.GarlanixSyncLocal;

public interface IGarlanixSyncLocalService
{
    /// <summary>
    /// Returns a value directly rather than a task, so an implementation cannot await I/O here and
    /// answers from state it already holds.
    /// </summary>
    GarlanixSyncStatus GetStatus();

    Task<IReadOnlyList<GarlanixSyncProductInfo>> ListProductsAsync(CancellationToken ct);
    Task<GarlanixSyncProductInfo> GetProductAsync(string productUuid, CancellationToken ct);
    Task<GarlanixSyncProductConfiguration> GetProductConfigurationAsync(string productUuid, CancellationToken ct);
    Task<GarlanixSyncRoomInfo> GetRoomInformationAsync(CancellationToken ct);
    Task<GarlanixSyncHostInfo> GetHostInformationAsync(CancellationToken ct);

    Task RebootProductAsync(string productUuid, CancellationToken ct);

    /// <summary>RightSight on/off and optional mode.</summary>
    Task<GarlanixSyncProductInfo> SetRightSightAsync(string productUuid, bool enabled, string mode, CancellationToken ct);

    Task<GarlanixSyncProductInfo> SetAntiFlickerAsync(string productUuid, string mode, CancellationToken ct);

    /// <summary>
    /// Takes a device UUID as well as the product UUID; brightness is unsigned, so a negative level
    /// cannot be passed.
    /// </summary>
    Task<GarlanixSyncProductInfo> SetDisplayBrightnessAsync(string productUuid, string deviceUuid, uint brightness, CancellationToken ct);

    /// <summary>Sparse audio update; pass only the subset you want to change.</summary>
    Task<GarlanixSyncProductInfo> SetAudioAsync(
        string productUuid,
        uint? speakerBoost,
        uint? noiseReduction,
        string reverbMode,
        CancellationToken ct);

    Task<GarlanixSyncProductInfo> SetBleAsync(string productUuid, string mode, CancellationToken ct);

    /// <summary>
    /// Returns a GarlanixSyncLatestFirmware for one product, separate from the progress records.
    /// </summary>
    Task<GarlanixSyncLatestFirmware> GetLatestFirmwareAsync(string productUuid, CancellationToken ct);

    /// <summary>
    /// Takes no product UUID and returns a list, unlike the per-product calls around it.
    /// </summary>
    Task<System.Collections.Generic.IReadOnlyList<GarlanixSyncFirmwareProgress>> GetFirmwareProgressAsync(CancellationToken ct);

    /// <summary>
    /// The version string names the package to install, and the result is the same progress type
    /// listed by GetFirmwareProgressAsync.
    /// </summary>
    Task<GarlanixSyncFirmwareProgress> UpdateFirmwareAsync(
        string productUuid, string firmwarePackageVersion, CancellationToken ct);

    /// <summary>
    /// Both bounds of the UTC window are nullable, so either can be passed as null; the result is a
    /// GarlanixSyncScheduledUpdate rather than product info.
    /// </summary>
    Task<GarlanixSyncScheduledUpdate> SetFirmwareScheduleAsync(
        string productUuid, System.DateTime? earliestUtc, System.DateTime? latestUtc, string firmwarePackageVersion, CancellationToken ct);
}
