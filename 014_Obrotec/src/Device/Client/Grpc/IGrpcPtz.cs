using Obrotec.CameraProto;

namespace Obrotec.Device.Client.Grpc
{
    /// <summary>
    /// Pan, tilt and zoom are each a separate call, so a move on several axes is not atomic.
    /// Another client can act between the calls.
    /// </summary>
    public interface IGrpcPtz
    {
        /// <summary>
        /// Gets the pan value in normalized space [0.0, 1.0] on the remote device.
        /// </summary>
        /// <returns>Task containing the current <see cref="SingleNormalizedPTZEntry"/></returns>
        public Task<SingleNormalizedPTZEntry> GetNormalizedPanAsync(int timeout, CancellationToken ct);

        /// <summary>
        /// Sets the pan value in normalized space [0.0, 1.0] on the remote device.
        /// </summary>
        public Task<DeviceStatus> SetNormalizedPanAsync(SingleNormalizedPTZEntry normalizedPan, int timeout, CancellationToken ct);

        /// <summary>
        /// Gets the tilt value in normalized space [0.0, 1.0] on the remote device.
        /// </summary>
        /// <returns>Task containing the current <see cref="SingleNormalizedPTZEntry"/></returns>
        public Task<SingleNormalizedPTZEntry> GetNormalizedTiltAsync(int timeout, CancellationToken ct);

        /// <summary>
        /// Sets the tilt value in normalized space [0.0, 1.0] on the remote device.
        /// </summary>
        public Task<DeviceStatus> SetNormalizedTiltAsync(SingleNormalizedPTZEntry normalizedTilt, int timeout, CancellationToken ct);

        /// <summary>
        /// Gets the zoom value in normalized space [0.0, 1.0] on the remote device.
        /// </summary>
        /// <returns>Task containing the current <see cref="SingleNormalizedPTZEntry"/></returns>
        public Task<SingleNormalizedPTZEntry> GetNormalizedZoomAsync(int timeout, CancellationToken ct);

        /// <summary>
        /// Sets the zoom value in normalized space [0.0, 1.0] on the remote device.
        /// </summary>
        public Task<DeviceStatus> SetNormalizedZoomAsync(SingleNormalizedPTZEntry normalizedZoom, int timeout, CancellationToken ct);

        /// <summary>
        /// Kept for older callers. Unlike the single-axis methods, it defaults timeout and token.
        /// </summary>
        [Obsolete("Use the individual set methods for pan, tilt and zoom instead")]
        public Task<PTZ> GetPtz(int timeout = 0, CancellationToken ct = default);

        [Obsolete("Use the individual set methods for pan, tilt and zoom instead")]
        public Task<DeviceStatus> SetPtz(PTZ ptz, int timeout = 0,
            CancellationToken ct = default);
    }
}
