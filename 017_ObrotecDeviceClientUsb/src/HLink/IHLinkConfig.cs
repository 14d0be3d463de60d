/*
 * Settings the HLink USB client reads: chunk sizes, per-operation response timeouts, salute
 * handshake values, reset backoff limits and probing intervals. GetMsgPackResponseTimeout gives a
 * timeout for each device model.
 */
using Obrotec.Device.Client.Usb.Models;
using Obrotec.Device.Model;

namespace Obrotec.Device.Client.Usb.HLink
{
    public interface IHLinkConfig
    {
        public int UsbChunkReadTimeout { get; }
        public int UsbReadChunkSize { get; }
        /// <summary>
        /// A derived default that covers every salute attempt: a chunk read timeout of 500 with 3
        /// attempts gives 1500.
        /// </summary>
        public int SaluteReadTimeout => UsbChunkReadTimeout * SaluteAttempts;
        public int SaluteLockTimeout { get; }
        public string SaluteResponse { get; }
        public int SaluteWriteTimeout { get; }
        public int SaluteAttempts { get; }
        public int DefaultGetResponseTimeout { get; }
        public int DefaultSetResponseTimeout { get; }
        public int TunneledGrpcResponseTimeout { get; }
        public int GetLogsResponseTimeout { get; }
        public int IqGetAutozoomResponseTimeout { get; }
        public int IqSetAutozoomResponseTimeout { get; }
        public int HcpWriteResponseTimeout { get; }
        public int HpkRunResponseTimeout { get; }
        public int GetMsgPackResponseTimeout(DeviceModel model);
        public int ResetInitDelay { get; }
        public int ResetMaxDelay { get; }
        public int ResetMaxAttempts { get; }
        public int ProbeInterval { get; }
        public int ProbeResponseTimeout { get; }
    }
}
