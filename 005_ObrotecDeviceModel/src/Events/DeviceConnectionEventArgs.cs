namespace Obrotec.Device.Model.Events
{
    using System;

    /// <summary>
    /// Device connection event argument descriptor.
    /// </summary>
    /// <param name="descriptor">The device descriptor</param>
    public class DeviceConnectionEventArgs(IDeviceDescriptor descriptor) : EventArgs()
    {
        /// <summary>
        /// Device descriptor object <see cref="IDeviceDescriptor"/>.
        /// </summary>
        public IDeviceDescriptor Descriptor { get; init; } = descriptor;
    }
}
