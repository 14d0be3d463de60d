namespace Obrotec.Device.Model
{
    /// <summary>
    /// Extensions to the <see cref="DeviceModel"/> class.
    /// </summary>
    public static class DeviceModelExtension
    {
        /// <summary>Get the VID and PID values for a given device model.</summary>
        public static (ushort Vid, ushort Pid) GetVidPid(this DeviceModel deviceModel) => deviceModel switch
        {
            DeviceModel.IQwithMic => (11225, 0x0021),
            DeviceModel.IQ => (11225, 0x0031),
            DeviceModel.Canvas => (11225, 0x0041),
            DeviceModel.One => (11225, 0x0051),
            DeviceModel.OneWithMic => (11225, 0x0071),
            DeviceModel.UsbAdapter => (11225, 0xBA01),
            DeviceModel.UsbToPoE => (11225, 0xBA5E),
            DeviceModel.S1 => (11225, 0xA031),
            DeviceModel.L1 => (11225, 0xA032),
            DeviceModel.Crew => (11225, 0xA033),
            DeviceModel.C1 => (11225, 0x1CEF),
            DeviceModel.C1MTR => (11225, 0x1CE1),
            DeviceModel.Unknown => (0, 0),
            // No vendor/product id is known for these (see the mapping in DeviceModel.cs).
            DeviceModel.CAM_12MP or DeviceModel.CAM_20MP or DeviceModel.GO_12MP or DeviceModel.C1C or
            DeviceModel.ObrotecGO or DeviceModel.HC_IQ_R3 or DeviceModel.Vc3Max or DeviceModel.UacMax or
            DeviceModel.L1_MicUnit or DeviceModel.L1_ComputeUnit or DeviceModel.SpeakerS or DeviceModel.RemoteS => (0, 0),
        };

        /// <summary>Get the Product ID for a given device model.</summary>
        public static ushort GetPid(this DeviceModel deviceModel) => deviceModel.GetVidPid().Pid;

        /// <summary>Get the friendly device name for a given device model.</summary>
        public static string GetDeviceName(this DeviceModel deviceModel) => deviceModel switch
        {
            DeviceModel.Unknown => "Unknown Device",
            DeviceModel.L1 => "Obrotec L1",
            DeviceModel.S1 => "Obrotec S1",
            DeviceModel.Crew => "Obrotec Crew",
            DeviceModel.IQ => "Obrotec IQ",
            DeviceModel.IQwithMic => "Obrotec IQ",
            DeviceModel.One => "Obrotec One",
            DeviceModel.OneWithMic => "Obrotec One",
            DeviceModel.Canvas => "Obrotec Canvas",
            DeviceModel.UsbAdapter => "Obrotec USB Adapter",
            DeviceModel.UsbToPoE => "Obrotec Network Adapter",
            DeviceModel.C1 => "Obrotec C1",
            DeviceModel.C1MTR => "Obrotec C1",
            DeviceModel.CAM_12MP => "Obrotec CAM 12MP",
            DeviceModel.CAM_20MP => "Obrotec CAM 20MP",
            DeviceModel.GO_12MP => "Obrotec GO 12MP",
            DeviceModel.C1C => "Obrotec C1C",
            DeviceModel.ObrotecGO => "Obrotec GO",
            DeviceModel.HC_IQ_R3 => "Obrotec IQ R3",
            DeviceModel.Vc3Max => "Obrotec VC3 Max",
            DeviceModel.UacMax => "Obrotec UAC Max",
            DeviceModel.L1_MicUnit => "Obrotec L1 Mic Unit",
            DeviceModel.L1_ComputeUnit => "Obrotec L1 Compute Unit",
            DeviceModel.SpeakerS => "Obrotec Speaker S",
            DeviceModel.RemoteS => "Obrotec Remote S",
        };
    }
}
