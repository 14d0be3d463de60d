namespace Obrotec.Device.Model.Events
{
    /// <summary>
    /// Enum for device access denied reasons, <see cref="DeviceAccessDeniedEventArgs"/> class.
    /// </summary>
    public enum DeviceAccessDeniedReason
    {
        /// <summary>
        /// Unknown reason why device access was denied.
        /// </summary>
        Unknown,

        /// <summary>
        /// Device access was denied due to permission not granted.
        /// </summary>
        PermissionNotGranted,
    }
}
