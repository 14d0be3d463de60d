/*
 * Declares asynchronous Ptz access: reading the current value and its minimum and maximum, setting
 * a value, and saving or restoring presets by index.
 */
using System.Threading.Tasks;
using Obrotec.Device.Client.Usb.Models;

namespace Obrotec.Device.Client.Usb
{
    public interface IUsbPtz
    {
        Task<Ptz> GetPtz(int timeout, System.Threading.CancellationToken ct = default);
        /// <summary>
        /// Unlike the preset setters, this takes a timeout and returns a SetPtzResponse.
        /// </summary>
        Task<SetPtzResponse> SetPtz(Ptz ptz, int timeout, System.Threading.CancellationToken ct = default);
        Task<Ptz> GetPtzMin(int timeout, System.Threading.CancellationToken ct = default);
        Task<Ptz> GetPtzMax(int timeout, System.Threading.CancellationToken ct = default);
        Task SetPtzPreset(int index, System.Threading.CancellationToken ct = default);
        Task RestorePtzPreset(int index, System.Threading.CancellationToken ct = default);
    }
}
