namespace Obrotec.Sdk.Detectors
{
    /// <summary>
    /// Controls when the detectors run. OnlyWhenStreaming is 0 and so is the default value.
    /// AlwaysOn keeps the detectors running even when nothing is streaming.
    /// </summary>
    public enum DetectorMode
    {
        /// <summary>
        /// <para>
        /// Detectors only run while the device is actively streaming.
        /// </para>
        /// This is the most common use case for detectors, as it can help the device by providing
        /// information about potential activity in the room while people are using the device.
        /// This mode is recommended when you only need detector information, while a stream is active
        /// </summary>
        OnlyWhenStreaming,
        /// <summary>
        /// <para>
        /// Detectors run regardless of the device state.
        /// </para>
        /// This mode is useful for use cases where you need to know if the room is occupied without being
        /// in a direct feedback loop with the stream (like an app, integration or native feature relying on
        /// the intelligence inside the device). This is generally used when the device is not actively streaming, 
        /// but can also be enabled during streaming if a device is intended to be used as a doorcam (always-on spaces).
        /// </summary>
        AlwaysOn
    }
}
