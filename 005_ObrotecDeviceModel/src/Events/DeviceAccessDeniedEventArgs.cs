namespace Obrotec.Device.Model.Events
{
    using System;

    /// <summary>
    /// Device access denied event argument descriptor (<see cref="EventArgs"/>)
    /// </summary>
    /// <param name="deviceDescriptor">Device descriptor</param>
    /// <param name="reason">Access denied reason</param>
    /// <param name="message">Access denied message</param>
    public class DeviceAccessDeniedEventArgs(IDeviceDescriptor deviceDescriptor, DeviceAccessDeniedReason reason, string message) : EventArgs
    {
        /// <summary>
        /// The device descriptor object (<see cref="IDeviceDescriptor"/>).
        /// </summary>
        public IDeviceDescriptor Descriptor { get; init; } = deviceDescriptor;

        /// <summary>
        /// The reason device access was denied (<see cref="DeviceAccessDeniedReason"/>).
        /// </summary>
        public DeviceAccessDeniedReason Reason { get; init; } = reason;

        /// <summary>
        /// The message why device access was denied.
        /// </summary>
        public string Message { get; init; } = message;
    }
}
