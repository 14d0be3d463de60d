namespace Obrotec.Device.Client.Usb.HLink
{
    /// <summary>
    /// Immutable set of HLink tuning values; every timeout and delay is in milliseconds, and each
    /// value can be overridden by name through the constructor while the rest keep their defaults.
    /// </summary>
    public record HLinkConfig : IHLinkConfig
    {
        /// <summary>
        /// Shared instance holding only the constructor defaults, so callers that need no tuning
        /// can use it without building their own.
        /// </summary>
        public static readonly HLinkConfig Default = new HLinkConfig();

        /// <summary>
        /// Maximum time the HLink will obtain audio control for audio pre-emption. Must be chosen in accordance with the USB speed and anticipated data volume for each transaction.
        /// </summary>
        public int MaxExclusiveLockTime { get; }

        /// <summary>
        /// Timeout for receiving a chunk during read operation. Must be chosen in accordance with the USB speed.
        /// </summary>
        public int UsbChunkReadTimeout { get; }

        /// <summary>
        /// Timeout for sending a chunk during write operation. Must be chosen in accordance with the USB speed.
        /// </summary>
        public int UsbChunkWriteTimeout { get; }

        /// <summary>
        /// Timeout for sending a chunk during write operation. Must be chosen in accordance with the USB speed.
        /// </summary>
        public int C1UsbChunkWriteTimeout { get; }

        /// <summary>
        /// Maximum size of individual USB sub-transfers during read operation. Not to be confused with the maximum transfer size specified by the HLink.
        /// This value must not be specified to be lower than 16 bytes, but may be specified to be above the actual buffer size supported by the platform
        /// or device, in which case the underlying platform will attempt to split the buffer up according to its own restrictions.
        /// </summary>
        public int UsbReadChunkSize { get; }

        /// <summary>
        /// Maximum size of individual USB sub-transfers during write operation. Not to be confused with the maximum transfer size specified by the HLink.
        /// This value must not be specified to be lower than 16 bytes, but may be specified to be above the actual buffer size supported by the platform
        /// or device, in which case the underlying platform will attempt to split the buffer up according to its own restrictions.
        /// </summary>
        public int UsbWriteChunkSize { get; }

        /// <summary>
        /// Timeout of H.Link audio lock during probe operations (salute, hello)
        /// </summary>
        public int SaluteLockTimeout { get; }

        /// <summary>
        /// Salute response sent by device, this configuration can change based on the device kind.
        /// CAM => H.Link
        /// HD  => HDLink Hub
        /// CONF_DEVICE => HDLink v2
        /// </summary>
        public string SaluteResponse { get; }

        /// <summary>
        /// Timeout in milliseconds for the salute write operation
        /// </summary>
        public int SaluteWriteTimeout { get; }

        /// <summary>
        /// Specifies number of attempts to make when probing for a
        /// supported protocol while opening the device
        /// </summary>
        public int SaluteAttempts { get; }

        /// <summary>
        /// Timeout for receiving a device response during read operation. Must be chosen in accordance with the current platform and expected response time.
        /// </summary>
        public int DefaultReceiveTimeout { get; }

        /// <summary>
        /// Timeout to read response of a commands.
        /// </summary>
        public int DefaultGetResponseTimeout { get; }

        /// <summary>
        /// Timeout to read response of set commands.
        /// </summary>
        public int DefaultSetResponseTimeout { get; }

        /// <summary>
        /// Grpc response timeout for tunneled commands over HLink
        /// </summary>
        public int TunneledGrpcResponseTimeout { get; }

        /// <summary>
        /// Timeout to read MsgPack structured response with commands.
        /// </summary>
        public int MsgPackGetResponseTimeout { get; }

        /// <summary>
        /// Timeout to read MsgPack structured response with commands for IQ/Stadium.
        /// </summary>
        public int IqMsgPackGetResponseTimeout { get; }

        /// <summary>
        /// Timeout to read the autozoom for IQ/Stadium.
        /// </summary>
        public int IqGetAutozoomResponseTimeout { get; }

        /// <summary>
        /// Timeout to read the updated autozoom for IQ/Stadium. Timeout is set to 500 ms because new autozoom values are only available up to 2 Hz.
        /// </summary>
        public int IqSetAutozoomResponseTimeout { get; }

        /// <summary>
        /// Timeout to read MsgPack structured response with erase logs commands. This needs larger timeout.
        /// </summary>
        public int EraseLogsResponseTimeout { get; }

        /// <summary>
        /// Timeout to read MsgPack structured response with get logs commands. This needs larger timeout.
        /// </summary>
        public int GetLogsResponseTimeout { get; }

        /// <summary>
        /// Timeout to read MsgPack structured response with hcp write commands. This needs larger timeout. Could be device sensitive.
        /// </summary>
        public int HcpWriteResponseTimeout { get; }

        /// <summary>
        /// Timeout to read MsgPack structured response with hpk run commands. This needs larger timeout. Could be device sensitive.
        /// </summary>
        public int HpkRunResponseTimeout { get; }

        /// <summary>
        /// Timeout to read MsgPack structured response with audio recording. This needs larger timeout.
        /// </summary>
        public int FetchAudioRecordingTimeout { get; }

        /// <summary>
        /// Initial time to allow USB device to disconnect and re-connect following reset
        /// </summary>
        public int ResetInitDelay { get; }

        /// <summary>
        /// Maximum time to wait for USB device to disconnect and re-connect following reset
        /// </summary>
        public int ResetMaxDelay { get; }

        /// <summary>
        /// Number of attempts to reconnect USB device following reset
        /// </summary>
        public int ResetMaxAttempts { get; }

        /// <summary>
        /// Delay between liveness probes
        /// </summary>
        public int ProbeInterval { get; }

        /// <summary>
        /// Response timeout for liveness probes
        /// </summary>
        public int ProbeResponseTimeout { get; }

        /// <summary>
        /// Every parameter has a default, so a caller may pass only the values it wants to change.
        /// No range is checked here: a chunk size below the 16-byte header size or a zero or
        /// negative timeout is stored as given.
        /// </summary>
        public HLinkConfig(
            int MaxExclusiveLockTime = 600000,
            int UsbChunkReadTimeout = 500,
            int UsbChunkWriteTimeout = 3000,
            int C1UsbChunkWriteTimeout = 12000,
            int UsbReadChunkSize = 32768,
            int UsbWriteChunkSize = 32768,
            int SaluteLockTimeout = 18000,
            string SaluteResponse = "HLink v0",
            int SaluteWriteTimeout = 1000,
            int SaluteAttempts = 3,
            int DefaultReceiveTimeout = 15000,
            int DefaultGetResponseTimeout = 250,
            int DefaultSetResponseTimeout = 250,
            int TunneledGrpcResponseTimeout = 500,
            int MsgPackGetResponseTimeout = 250,
            int IqMsgPackGetResponseTimeout = 5000,
            int IqGetAutozoomResponseTimeout = 1500,
            int IqSetAutozoomResponseTimeout = 500,
            int EraseLogsResponseTimeout = 4000,
            int GetLogsResponseTimeout = 8000,
            int HcpWriteResponseTimeout = 15000,
            int HpkRunResponseTimeout = 15000,
            int FetchAudioRecordingTimeout = 30000,
            int ResetInitDelay = 1000,
            int ResetMaxDelay = 60000,
            int ResetMaxAttempts = 8,
            int ProbeInterval = 12000,
            int ProbeResponseTimeout = 500
        )
        {
            // Each parameter carries the same name as its property, so the "this." prefix is
            // required; without it the parameter would simply be assigned to itself and the
            // property would stay at zero.
            this.MaxExclusiveLockTime = MaxExclusiveLockTime;
            this.UsbChunkReadTimeout = UsbChunkReadTimeout;
            this.UsbChunkWriteTimeout = UsbChunkWriteTimeout;
            this.C1UsbChunkWriteTimeout = C1UsbChunkWriteTimeout;
            this.UsbReadChunkSize = UsbReadChunkSize;
            this.UsbWriteChunkSize = UsbWriteChunkSize;
            this.SaluteLockTimeout = SaluteLockTimeout;
            // Stored as given; it is never checked here for null or empty.
            this.SaluteResponse = SaluteResponse;
            this.SaluteWriteTimeout = SaluteWriteTimeout;
            this.SaluteAttempts = SaluteAttempts;
            this.DefaultReceiveTimeout = DefaultReceiveTimeout;
            this.DefaultGetResponseTimeout = DefaultGetResponseTimeout;
            this.DefaultSetResponseTimeout = DefaultSetResponseTimeout;
            this.TunneledGrpcResponseTimeout = TunneledGrpcResponseTimeout;
            this.MsgPackGetResponseTimeout = MsgPackGetResponseTimeout;
            this.IqMsgPackGetResponseTimeout = IqMsgPackGetResponseTimeout;
            this.IqGetAutozoomResponseTimeout = IqGetAutozoomResponseTimeout;
            this.IqSetAutozoomResponseTimeout = IqSetAutozoomResponseTimeout;
            this.EraseLogsResponseTimeout = EraseLogsResponseTimeout;
            this.GetLogsResponseTimeout = GetLogsResponseTimeout;
            this.HcpWriteResponseTimeout = HcpWriteResponseTimeout;
            this.HpkRunResponseTimeout = HpkRunResponseTimeout;
            this.FetchAudioRecordingTimeout = FetchAudioRecordingTimeout;
            this.ResetInitDelay = ResetInitDelay;
            this.ResetMaxDelay = ResetMaxDelay;
            this.ResetMaxAttempts = ResetMaxAttempts;
            this.ProbeInterval = ProbeInterval;
            this.ProbeResponseTimeout = ProbeResponseTimeout;
        }

        /// <summary>
        /// Picks the MsgPack response timeout for a device model. With the defaults the listed
        /// models get 5000 ms and every other model gets 250 ms, twenty times shorter.
        /// </summary>
        public int GetMsgPackResponseTimeout(Obrotec.Device.Model.DeviceModel model)
        {
            // Any model not listed, including one added to the enum later, falls to the default
            // branch and gets the short timeout.
            switch (model)
            {
                case Obrotec.Device.Model.DeviceModel.IQ:
                case Obrotec.Device.Model.DeviceModel.CAM_12MP:
                case Obrotec.Device.Model.DeviceModel.CAM_20MP:
                case Obrotec.Device.Model.DeviceModel.GO_12MP:
                    return IqMsgPackGetResponseTimeout;
                default:
                    return MsgPackGetResponseTimeout;
            }
        }
    }
}
