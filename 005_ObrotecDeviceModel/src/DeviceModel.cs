namespace Obrotec.Device.Model
{
    /// <summary>
    /// Enum for supported device types.
    /// </summary>
    public enum DeviceModel
    {
        /// <summary>Unknown device.</summary>
        Unknown,

        /// <summary>Obrotec N: series.</summary>
        IQ,

        /// <summary>Obrotec IQ with mic.</summary>
        IQwithMic,

        /// <summary>Canvas device.</summary>
        Canvas,

        /// <summary>NOT RELEASED. Obrotec One.</summary>
        One,

        /// <summary>NOT RELEASED. Obrotec One with mic.</summary>
        [System.Obsolete("Unreleased device. Enum value will be removed in SDK version 3.")]
        OneWithMic,

        /// <summary>USB Adapter</summary>
        UsbAdapter,

        /// <summary>USB to PoE adapter.</summary>
        UsbToPoE,

        /// <summary>L1 device.</summary>
        L1,

        /// <summary>S1 device.</summary>
        S1,

        /// <summary>Crew device.</summary>
        Crew,

        /// <summary>C1 device.</summary>
        C1,

        /// <summary>
        /// C1 MTR device.
        /// </summary>
        C1MTR,

        CAM_12MP, CAM_20MP, GO_12MP, C1C
    }
}
