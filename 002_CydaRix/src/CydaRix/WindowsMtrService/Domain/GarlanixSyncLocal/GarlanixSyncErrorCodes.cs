namespace CydaRix.WindowsMtrService.Domain.GarlanixSyncLocal;

/// <summary>
/// What Sync's error codes mean when a human is reading them.
///
/// Codes outside this table stay readable as numbers — an unknown code is news, not noise.
/// </summary>
public static class GarlanixSyncErrorCodes
{
    /// <summary>
    /// Keyed by the code Sync reports.
    /// </summary>
    private static readonly IReadOnlyDictionary<uint, string> Explanations = new Dictionary<uint, string>
    {
        [10002] = "Sync could not open the device. Another application may hold it exclusively.",
        [10006] = "Sync could not find the device. It may have been unplugged.",
        [10051] = "The device is in use. On an MTR this usually means Teams holds the camera or microphone; "
            + "retry when the room is idle.",
        [10064] = "The firmware update failed.",
        [10079] = "A device in the room is in use, so the operation was refused for the whole room. "
            + "Retry when the room is idle.",

        [20000] = "Unsupported conference device.",
        [20010] = "Another application is using the device and prevented the operation. On an MTR, "
            + "close the Teams camera preview or end the call and retry.",

        [30002] = "Invalid input data. One of the supplied values is outside the range Sync accepts.",
        [30003] = "This product does not support the requested feature.",

        [40003] = "RightSight is not supported on this product.",
        [40004] = "RightSight is not supported on this operating system. Logitech ships RightSight for "
            + "64-bit Windows only.",
        [40101] = "Sync could not start the RightSight service process.",
        [40102] = "Another instance of RightSight is already running.",
        [40199] = "The RightSight service executable is missing. Reinstall or repair Logitech Sync.",

        [40301] = "The device serial is invalid or the device is no longer connected.",
        [40302] = "This feature requires RightSight to be switched on.",
        [40303] = "This feature requires the camera mainstream to be active. Start the camera preview or join "
            + "a call, then retry.",
        [50001] = "Sync rejected the request as malformed.",

        [60000] = "Sync failed to read or save its settings.",
        [60001] = "The room name cannot be empty.",
    };

    /// <summary>The meaning of a code Sync reported, or null when it is not one this service knows.</summary>
    public static string? Explain(uint errorCode) =>
        Explanations.TryGetValue(errorCode, out var explanation) ? explanation : null;

    /// <summary>
    /// A code the way a human reads an error: the number, its message when there is one, and
    /// what the number means here when the table knows it. Joins all the codes Sync reported.
    /// </summary>
    public static string Describe(IReadOnlyList<GarlanixSyncError> errors)
    {
        // Return a fixed phrase instead of an empty string, so a log line never ends on nothing.
        if (errors.Count == 0)
        {
            return "no error detail";
        }

        // Order follows Sync's list, and duplicate codes are kept. For example, [10051 "busy",
        // 99999 ""] gives "10051: busy: The device is in use...; 99999".
        return string.Join("; ", errors.Select(error =>
        {
            // The number always comes first, so an unknown code stays visible even without a
            // message or an explanation.
            var parts = new List<string> { error.ErrorCode.ToString() };
            // A blank message is skipped so that no empty segment appears between the ": "
            // separators.
            if (!string.IsNullOrWhiteSpace(error.ErrorMessage))
            {
                parts.Add(error.ErrorMessage);
            }

            var explanation = Explain(error.ErrorCode);
            if (explanation is not null)
            {
                parts.Add(explanation);
            }

            return string.Join(": ", parts);
        }));
    }
}
