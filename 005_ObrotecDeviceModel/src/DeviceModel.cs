// DeviceModel: this enum against the names the SDK (016) was written for.
// 016 names devices by other names than this (older, smaller) enum. Each of 016's names is pointed at the member below
// that means the same device, read from which device class takes it, the vendor/product ids of DeviceConstant and the
// comments beside each use. Names that always appear together in 016 stand for a family; inside a family the pairing
// does not change what the code does.
//
//   016 name(s)                                          member here            read from
//   Aero, Ptz, PtzFaceIdShoulder, FaceId, Atlas          IQ, IQwithMic, Canvas, UsbDeviceMonitor.CreateDevice -> IqCameraDevice: the HLink
//                                                        One, OneWithMic        cameras, PIDs 0x00xx (IsObrotecIqSeries)
//   Poverty, Heimdall, Soul, Light                       UsbAdapter, S1, L1,    CreateDevice -> UsbAdapterDevice: the adapter PIDs 0xBA01
//                                                        Crew                   and 0xA0xx (DeviceConstant.IsUsbAdapterConnected)
//   ObrotecGo, ObrotecWork                               C1, C1MTR              CreateDevice -> UsbV2Device (USB gRPC tunnel, own services)
//   Brio, Zoom (recognised, refused)                     UsbToPoE, Unknown      IsSupportedSdkUsbDevice is false for these two
//   WarbyUsb, EagleUsb (USB, IQ thresholds)              IQ, IQwithMic          FirmwareFeatureSupportVersion
//   AgoraOnetap (autozoom modes, no genius framing)      One, OneWithMic        FirmwareFeatureSupportVersion
//   WarbyPartner, EaglePartner (Falcon thresholds)       L1, S1                 FirmwareFeatureSupportVersion (adapter family on USB)
//   HlinkProductionLine (smartbase, updates cameras)     UsbAdapter             FirmwareFeatureSupportVersion
//   ArchieHusk (smartbase only)                          Crew                   FirmwareFeatureSupportVersion
//   WarbyBarra, EagleBarra (standalone, not smartbase)   C1, C1MTR              FirmwareFeatureSupportVersion
//   Obrotec_IQ, Obrotec_IQA, Obrotec_IQB                 IQ, IQwithMic          FirmwareChecker target "iq"
//   CanvasS                                              Canvas                 FirmwareChecker target "canvas"
//   Obrotec_Crew, IpMultiCamera, MultiCameraDevice,      Crew                   FirmwareChecker target "crew"; 006 turns an L1 in Crew
//   ObrotecOrbit                                                                primary mode into Crew; multi-camera device classes
//   C1_ComputeUnit, C1_MicUnit                           C1, C1MTR              FirmwareChecker target "c1"; one device, two variants
//   FO_CC, FO_TC10, FO_SRC, FO_SRC_C26, FO_TC20          L1, S1, C1, C1MTR,     FramingModeService: the gRPC cameras' framing features
//                                                        Crew                   (FO_SRC*: speaker-centric only, the C1 with mic unit)
//   Atom, Bolt, Heart, Neutrino                          IQ, IQwithMic, Canvas, DetectorOptions.DefaultFor (HLink detections of the
//                                                        One                    USB cameras; every arm gives the same options)
//   Others, UNKNOWN                                      Unknown                generic name; obsolete firmware parsers
//
// Members added at the end, with no counterpart above (no vendor/product id known, so GetDeviceModel never yields
// them and GetVidPid gives (0, 0)):
//   ObrotecGO (UsbAdapterDevice's GO gateway), HC_IQ_R3 (IqCameraDevice), Vc3Max, UacMax (UsbCommunicator),
//   L1_MicUnit, L1_ComputeUnit, SpeakerS, RemoteS (FirmwareChecker: no remote firmware);
//   CAM_12MP, CAM_20MP, GO_12MP, C1C were appended for 017 (HLinkConfig, C1 chunk-write fix).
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

        CAM_12MP, CAM_20MP, GO_12MP, C1C,

        /// <summary>Obrotec GO gateway behind the USB adapter device class.</summary>
        ObrotecGO,

        /// <summary>IQ R3: PTZ and framing modes only.</summary>
        HC_IQ_R3,

        /// <summary>USB devices that report no separate camera version.</summary>
        Vc3Max, UacMax,

        /// <summary>Units without remote firmware.</summary>
        L1_MicUnit, L1_ComputeUnit, SpeakerS, RemoteS
    }
}
