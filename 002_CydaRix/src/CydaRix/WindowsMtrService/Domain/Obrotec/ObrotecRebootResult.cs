namespace CydaRix.WindowsMtrService.Domain.Obrotec;

/// <summary>
/// Outcome of sending a reboot command to a Obrotec camera.
/// </summary>
/// <param name="Succeeded">True when the Obrotec camera accepted the reboot command.</param>
/// <param name="Connected">
/// True when the Obrotec camera was reachable; false when it was not connected.
/// </param>
/// <param name="Detail">Optional human readable reason when the command failed.</param>
public readonly record struct ObrotecRebootResult(bool Succeeded, bool Connected, string? Detail)
{
    /// <summary>
    /// Connected is true on success because the camera accepted the command.
    /// </summary>
    public static ObrotecRebootResult Ok() => new(true, true, null);

    /// <summary>
    /// Connected false with Succeeded false means the serial was not in the cache or was dropped
    /// before the command was sent.
    /// </summary>
    public static ObrotecRebootResult NotConnected() => new(false, false, null);

    /// <summary>
    /// Connected stays true here: the camera was reached but refused the reboot or failed to carry
    /// it out.
    /// </summary>
    public static ObrotecRebootResult Failed(string detail) => new(false, true, detail);
}
