using Garlanix.Proto;
using Microsoft.Extensions.Logging;

namespace CydaRix.WindowsMtrService.Domain.GarlanixSyncLocal;

public sealed partial class GarlanixSyncLocalService
{
    /// <summary>
    /// Holds the per-product lock, rejects unsupported capabilities, sends the command, then
    /// waits up to <see cref="MutationConfirmationWindow"/> for a change event before returning
    /// the product's current state.
    /// </summary>
    private async Task<GarlanixSyncProductInfo> MutateAsync(
        string productUuid,
        string capability,
        Func<GarlanixSyncProductInfo, bool> isSupported,
        Func<GarlanixSyncProductInfo, CancellationToken, Task<Garlanix.Proto.Response>> send,
        Func<Garlanix.Proto.Response, IEnumerable<Error>> selectErrors,
        string operation,
        CancellationToken ct,
        bool verifyVideoAcceptance = false)
    {
        // Lock before the product read so the support check, the snapshot captured below and the
        // request all see one consistent state for this product.
        var gate = LockFor(productUuid);
        await gate.WaitAsync(ct).ConfigureAwait(false);
        string? previousVideoErrorCode = null;
        DateTime? previousVideoErrorAtUtc = null;
        // Assigned inside the try; it is awaited only if the try finishes, since any throw leaves
        // the method first.
        Task<bool> confirmation;
        try
        {
            var product = await GetProductAsync(productUuid, ct).ConfigureAwait(false);
            if (!isSupported(product))
            {
                throw new GarlanixSyncUnsupportedException(productUuid, capability);
            }

            if (verifyVideoAcceptance)
            {
                previousVideoErrorCode = product.VideoSettings?.ErrorCode;
                previousVideoErrorAtUtc = product.VideoSettings?.ErrorAtUtc;
            }

            // Armed before the request so the confirming event cannot race ahead of us.
            confirmation = _cache.WaitForChangeAsync(productUuid, MutationConfirmationWindow, ct);

            // If send or the error check throws, the armed wait is abandoned and ends on its own
            // after the window.
            var response = await send(product, ct).ConfigureAwait(false);
            EnsureNoErrors(selectErrors(response), operation);
        }
        finally
        {
            // Released before the wait so other mutations on the product do not queue behind the
            // confirmation window.
            gate.Release();
        }

        // A command Sync accepted may still produce no event; the read below then returns the
        // cached state.
        if (!await confirmation.ConfigureAwait(false))
        {
            _logger.LogInformation(
                "Sync accepted '{Operation}' for {ProductUuid} but sent no confirming event within {TimeoutSeconds}s; returning cached state.",
                operation, Sanitize(productUuid), MutationConfirmationWindow.TotalSeconds);
        }

        // Read after the wait so an event that did arrive is reflected; no event means the
        // pre-change cached state is returned.
        var updated = await GetProductAsync(productUuid, ct).ConfigureAwait(false);

        // The video-settings response acknowledges the WebSocket request; the device can still
        // reject the change afterward and publish its only signal as a VideoSettings error code.
        if (verifyVideoAcceptance)
        {
            EnsureDeviceAcceptedVideoSettings(updated, operation, previousVideoErrorCode, previousVideoErrorAtUtc);
        }

        return updated;
    }

    private static void EnsureDeviceAcceptedVideoSettings(
        GarlanixSyncProductInfo product,
        string operation,
        string? previousErrorCode,
        DateTime? previousErrorAtUtc)
    {
        var settings = product.VideoSettings;
        if (settings is null || string.IsNullOrWhiteSpace(settings.ErrorCode))
        {
            return;
        }

        // Reject only an error that arrived as a new transition from this successful request.
        // Repeats of an already-cached error cannot be attributed to the setting.
        if (string.Equals(settings.ErrorCode, previousErrorCode, StringComparison.Ordinal) &&
            settings.ErrorAtUtc == previousErrorAtUtc)
        {
            return;
        }

        // A non-numeric code is still reported, with code 0 and the raw text as the message.
        var parsed = uint.TryParse(settings.ErrorCode, out var code);
        var description = parsed ? GarlanixSyncErrorCodes.Explain(code) : null;
        throw new GarlanixSyncRemoteException(
            $"Logitech Sync accepted '{operation}' but the device rejected it " +
            $"(error {Sanitize(settings.ErrorCode)}){(description is null ? "." : ": " + description)}",
            [new GarlanixSyncError { ErrorCode = parsed ? code : 0, ErrorMessage = description ?? settings.ErrorCode }]);
    }

    /// <summary>
    /// RightSight cannot be configured when Sync reports it unsupported on this operating
    /// system or when the product needs a firmware update first.
    /// </summary>
    private static void EnsureRightSightUsable(GarlanixSyncProductInfo product)
    {
        // Any other status, or a product without RightSight data, passes through.
        switch (product.RightSight?.Status)
        {
            case "UNSUPPORTED_OS":
                throw new GarlanixSyncUnsupportedException(product.Uuid, "rightsight",
                    "Logitech Sync reports RightSight is not supported on this operating system, so the setting cannot be applied.");
            case "UPDATE_REQUIRED":
                throw new GarlanixSyncConflictException(
                    $"RightSight on '{Sanitize(product.Uuid)}' requires a firmware update before it can be configured. " +
                    "Update the product firmware and retry.");
        }
    }

    /// <summary>
    /// A product that is in use must not start or schedule a firmware update: the update
    /// would interrupt the live activity.
    /// </summary>
    private static void EnsureNotInUse(GarlanixSyncProductInfo product, string operation)
    {
        if (product.IsInUse)
        {
            throw new GarlanixSyncConflictException(
                $"Refusing to {operation} for '{Sanitize(product.Uuid)}' while it is in use " +
                $"(state {Sanitize(product.ConnectionState)}). Retry when the room is free.");
        }
    }

    /// <summary>
    /// Picks the display-capable device a brightness change applies to, refusing to guess when
    /// more than one is present.
    /// </summary>
    private static GarlanixSyncDeviceInfo ResolveDisplayDevice(GarlanixSyncProductInfo product, string? deviceUuid)
    {
        var displays = product.Devices.Where(d => d.Display is not null).ToList();
        if (!string.IsNullOrWhiteSpace(deviceUuid))
        {
            // An explicit UUID is matched ignoring case and only among display-capable devices, so
            // a non-display device UUID is reported as not found.
            return displays.FirstOrDefault(d => string.Equals(d.Uuid, deviceUuid, StringComparison.OrdinalIgnoreCase))
                ?? throw new GarlanixSyncNotFoundException(
                    $"Product '{Sanitize(product.Uuid)}' has no display device with UUID '{Sanitize(deviceUuid)}'.");
        }

        if (displays.Count > 1)
        {
            throw new GarlanixSyncConflictException(
                $"Product '{Sanitize(product.Uuid)}' has {displays.Count} display devices. Supply deviceUuid to choose one: " +
                string.Join(", ", displays.Select(d => Sanitize(d.Uuid))));
        }

        // No display device at all means unsupported rather than not found.
        return displays.Count == 1
            ? displays[0]
            : throw new GarlanixSyncUnsupportedException(product.Uuid, "display");
    }

    /// <summary>
    /// Logitech Sync's audio command has no device-UUID field, so with more than one
    /// audio-capable device there is no way to direct the command — sending it would change an
    /// arbitrary device. Refuse instead.
    /// </summary>
    private static GarlanixSyncDeviceInfo ResolveAudioDevice(GarlanixSyncProductInfo product)
    {
        var audio = product.Devices.Where(d => d.Audio is not null).ToList();
        if (audio.Count > 1)
        {
            throw new GarlanixSyncConflictException(
                $"Product '{Sanitize(product.Uuid)}' has {audio.Count} audio-capable devices. Logitech Sync's audio request has " +
                $"no device UUID, so the target is ambiguous: {string.Join(", ", audio.Select(d => Sanitize(d.Uuid)))}");
        }

        return audio.Count == 1
            ? audio[0]
            : throw new GarlanixSyncUnsupportedException(product.Uuid, "audio");
    }

    private static T RequireEnum<T>(string? value, string parameterName) where T : struct, Enum
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new GarlanixSyncConflictException($"'{parameterName}' is required. Expected one of: {string.Join(", ", Enum.GetNames<T>())}");
        }

        // Never returns the default; ParseEnum throws on non-blank input that matches no name.
        return ParseEnum(value, default(T));
    }

    private static T ParseEnum<T>(string? value, T fallback) where T : struct, Enum
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return fallback;
        }

        // Accept the enum name with or without underscores, ignoring case.
        var candidate = value.Replace("_", string.Empty, StringComparison.Ordinal);
        foreach (var member in Enum.GetValues<T>())
        {
            if (string.Equals(member.ToString(), candidate, StringComparison.OrdinalIgnoreCase))
            {
                return member;
            }
        }

        throw new GarlanixSyncConflictException(
            $"'{Sanitize(value)}' is not a valid {typeof(T).Name}. Expected one of: {string.Join(", ", Enum.GetNames<T>())}");
    }
}
