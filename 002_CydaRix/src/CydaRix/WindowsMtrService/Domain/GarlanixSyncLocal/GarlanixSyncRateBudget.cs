/*
 * Spaces out requests to the Sync service by keeping a minimum gap per request kind. Describe
 * turns a protobuf Request into a kind string, and that string is looked up in a static table of
 * gaps. TryReserve checks the gap and records the send time under one lock. ReserveAsync builds on
 * it: it sleeps through short waits and throws for long ones. Refund undoes a reservation, and
 * PenaliseFromRemote restarts a gap after the service reports rate limiting. A kind that is not in
 * the table is never limited.
 */
using System.Collections.Concurrent;

using Garlanix.Proto;

using Microsoft.Extensions.Logging;

namespace CydaRix.WindowsMtrService.Domain.GarlanixSyncLocal;

public sealed class GarlanixSyncRateBudget {
    /// <summary>
    /// The same clock supplies the timestamps and the delays in ReserveAsync, so an injected test
    /// clock controls both.
    /// </summary>
    public GarlanixSyncRateBudget(TimeProvider? clock = null) {
        _clock = clock ?? TimeProvider.System;
    }

    /// <summary>
    /// Gives TimeSpan.Zero for a kind that has no entry in Windows, and that zero then appears in
    /// DescribeLimit and PenaliseFromRemote results.
    /// </summary>
    public static TimeSpan WindowFor( string requestKind ) {
        return Windows.TryGetValue( requestKind, out TimeSpan window ) ? window : TimeSpan.Zero;
    }

    /// <summary>
    /// Uses the inner RequestCase name for the listed payload kinds and the outer PayloadCase name
    /// for any other kind. The string is only rate limited if it matches a Windows key exactly
    /// under ordinal comparison.
    /// </summary>
    public static string Describe( Request request ) {
        return request.PayloadCase switch {
            Request.PayloadOneofCase.ProductRequest => request.ProductRequest.RequestCase.ToString(),
            Request.PayloadOneofCase.FirmwareRequest => request.FirmwareRequest.RequestCase.ToString(),
            Request.PayloadOneofCase.ConfigurationRequest => request.ConfigurationRequest.RequestCase.ToString(),
            Request.PayloadOneofCase.VideoSettingsRequest => request.VideoSettingsRequest.RequestCase.ToString(),
            Request.PayloadOneofCase.DeviceSettingsRequest => request.DeviceSettingsRequest.RequestCase.ToString(),
            Request.PayloadOneofCase.BleSettingsRequest => request.BleSettingsRequest.RequestCase.ToString(),
            Request.PayloadOneofCase.RoomRequest => request.RoomRequest.RequestCase.ToString(),
            _ => request.PayloadCase.ToString()
        };
    }

    /// <summary>
    /// Example: a 250 ms kind last reserved 100 ms ago yields 150 ms, which is slept before
    /// retrying. A 3-minute kind reserved 1 minute ago yields 2 minutes, which exceeds 2 s and
    /// throws. The loop re-checks after each delay because another caller may have taken the slot
    /// meanwhile.
    /// </summary>
    public async Task ReserveAsync( string requestKind, CancellationToken ct ) {
        while( !TryReserve( requestKind, out TimeSpan waitFor ) ) {
            if( waitFor > LongestAbsorbableWait )
                throw new GarlanixSyncRateLimitedException( requestKind, waitFor, DescribeLimit( requestKind, waitFor ) );
            await Task.Delay( waitFor, _clock, ct ).ConfigureAwait( false );
        }
    }

    public static string DescribeLimit( string requestKind, TimeSpan retryAfter ) {
        TimeSpan window = WindowFor( requestKind );
        // Windows of a minute or longer are shown in minutes and shorter ones in seconds: 3
        // minutes gives "3 minutes" and 250 ms gives "0.25s". The retry time is rounded up, so 1.2
        // s is shown as "2s".
        string windowText = window >= TimeSpan.FromMinutes( 1 ) ? $"{window.TotalMinutes:0.#} minutes" : $"{window.TotalSeconds:0.###}s";
        return $"Logitech Sync allows {requestKind} once every {windowText}. "+$"Retry in {Math.Ceiling( retryAfter.TotalSeconds ):0}s.";
    }

    /// <summary>
    /// The check and the write happen under one lock, so two concurrent callers cannot both pass
    /// inside the same window. A successful call records now as the last send, which means the
    /// window starts at reservation, not at the actual send.
    /// </summary>
    public bool TryReserve( string requestKind, out TimeSpan retryAfter ) {
        retryAfter = TimeSpan.Zero;
        if( !Windows.TryGetValue( requestKind, out TimeSpan window ) )
            return true;

        DateTimeOffset now = _clock.GetUtcNow();
        lock( _gate ) {
            if( _lastSentTicks.TryGetValue( requestKind, out long lastTicks ) ) {
                TimeSpan elapsed = now - new DateTimeOffset( lastTicks, TimeSpan.Zero );
                // Example: with a 1 s window and 400 ms elapsed, retryAfter is 600 ms.
                if( elapsed < window ) {
                    retryAfter = window - elapsed;
                    return false;
                }
            }

            // The time is stored as UTC ticks and is rebuilt with a zero offset when read.
            _lastSentTicks[requestKind] = now.UtcTicks;
            return true;
        }
    }

    /// <summary>
    /// Removes the kind's entry entirely, so the next TryReserve for that kind passes at once.
    /// </summary>
    public void Refund( string requestKind ) {
        lock( _gate ) {
            _lastSentTicks.TryRemove( requestKind, out _ );
        }
    }

    /// <summary>
    /// Restarts the window from now whatever was recorded before. For an unknown kind it still
    /// writes an entry but returns zero, and TryReserve ignores that entry.
    /// </summary>
    public TimeSpan PenaliseFromRemote( string requestKind ) {
        TimeSpan window = WindowFor( requestKind );
        lock( _gate ) {
            _lastSentTicks[requestKind] = _clock.GetUtcNow().UtcTicks;
        }
        return window;
    }

    public void Reset() {
        lock( _gate ) {
            _lastSentTicks.Clear();
        }
    }

    private static readonly TimeSpan ProductRead = TimeSpan.FromMinutes( 3 );
    private static readonly TimeSpan OneSecond = TimeSpan.FromSeconds( 1 );
    private static readonly TimeSpan Fast = TimeSpan.FromMilliseconds( 250 );

    /// <summary>
    /// Keys are compared ordinally, so each key must equal a Describe result exactly. Product reads
    /// get 3 minutes, and most writes get 250 ms.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, TimeSpan> Windows = new Dictionary<string, TimeSpan>( StringComparer.Ordinal ) {
        ["GetAllProductsRequest"] = ProductRead,
        ["GetProductByIdRequest"] = ProductRead,
        ["GetProductConfigurationRequest"] = ProductRead,
        ["SetProductConfigurationRequest"] = Fast,
        ["ClearProductConfigurationRequest"] = Fast,
        ["ForgetDeviceRequest"] = OneSecond,
        ["SendProductRebootRequest"] = Fast,
        ["SendGenerateBugReportRequest"] = Fast,
        ["GetFirmwareUpdateProgressRequest"] = Fast,
        ["GetLatestFirmwareByProductIdRequest"] = OneSecond,
        ["UpdateFirmwareByIdRequest"] = OneSecond,
        ["UpdateAllFirmwareRequest"] = OneSecond,
        ["SetFirmwareUpdateScheduleRequest"] = OneSecond,
        ["GetGarlanixSyncConfigurationRequest"] = Fast,
        ["GetHostInformationRequest"] = Fast,
        ["SetGarlanixSyncConfigurationRequest"] = Fast,
        ["SetRightSightConfigurationRequest"] = Fast,
        ["SetAntiFlickerConfigurationRequest"] = Fast,
        ["SetPresetRecallConfigurationRequest"] = Fast,
        ["SetCameraSettingsConfigurationRequest"] = TimeSpan.FromMilliseconds( 150 ),
        ["SetDeviceWhiteboardConfigurationRequest"] = Fast,
        ["SetDeviceWhiteboardEditBoundariesRequest"] = Fast,
        ["SetAudioSpeakerBoostRequest"] = Fast,
        ["SetAudioNoiseReductionRequest"] = Fast,
        ["SetAudioReverbModeRequest"] = Fast,
        ["SetBleConfigurationRequest"] = Fast,
        ["GetRoomInformationRequest"] = TimeSpan.FromMilliseconds( 300 ),
        ["BulkSetRoomInformationRequest"] = Fast,
        ["SetRoomNameRequest"] = OneSecond,
        ["SetRoomMaxOccupancyRequest"] = Fast,
        ["SetRoomOccupancyModeRequest"] = Fast
    };

    /// <summary>
    /// Waits beyond this throw GarlanixSyncRateLimitedException instead of delaying.
    /// </summary>
    private static readonly TimeSpan LongestAbsorbableWait = TimeSpan.FromSeconds( 2 );

    private readonly TimeProvider _clock;
    /// <summary>
    /// Holds the UTC ticks of the last reservation for each kind. All writes also take _gate, so
    /// check-and-set stays atomic.
    /// </summary>
    private readonly ConcurrentDictionary<string, long> _lastSentTicks = new( StringComparer.Ordinal );
    private readonly object _gate = new();
}
