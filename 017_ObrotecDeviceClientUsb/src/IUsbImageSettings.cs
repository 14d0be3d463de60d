using System.Threading.Tasks;

namespace Obrotec.Device.Client.Usb
{
    /// <summary>
    /// Contract for reading and changing the camera's image settings. Brightness and saturation
    /// values are kept on a 0-100 scale in both directions.
    /// </summary>
    public interface IUsbImageSettings
    {
        /// <summary>
        /// Get brightness of the camera image
        /// </summary>
        /// <param name="timeout">timeout given to the req-resp call</param>
        /// <returns>brightness in range 0-100</returns>
        public Task<int> GetBrightness(int timeout, System.Threading.CancellationToken ct = default);
        /// <summary>
        /// Set brightness of the camera image
        /// </summary>
        /// <param name="brightness">new brightness value in range 0-100</param>
        public Task SetBrightness(int brightness, System.Threading.CancellationToken ct = default);
        /// <summary>
        /// get saturation of the camera image
        /// </summary>
        /// <param name="timeout">timeout given to the req-resp call</param>
        /// <returns>saturation in range 0-100</returns>
        public Task<int> GetSaturation(int timeout, System.Threading.CancellationToken ct = default);
        /// <summary>
        /// set saturation of the camera image
        /// </summary>
        /// <param name="saturation">new saturation value in range 0-100</param>
        public Task SetSaturation(int saturation, System.Threading.CancellationToken ct = default);
        /// <summary>
        /// Stores the current color settings in the preset slot at index. The valid range of index
        /// is not fixed by this contract.
        /// </summary>
        Task SetColorPreset(int index, System.Threading.CancellationToken ct);
        /// <summary>
        /// Applies the color settings stored earlier in the preset slot at index.
        /// </summary>
        Task RestoreColorPreset(int index, System.Threading.CancellationToken ct);
    }
}
