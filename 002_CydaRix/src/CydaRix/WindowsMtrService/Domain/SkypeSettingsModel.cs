/*
 * Describes, as a tree of plain settings classes, a JSON document of meeting-room options. It
 * holds top-level flags, volumes and display strings, plus nested objects for the sign-in account,
 * audio and camera devices, theming, log sending, coordinated meetings and two display outputs.
 * System.Text.Json binds each property through its JsonPropertyName key, so the camelCase keys,
 * not the C# names, form the wire contract. Almost every member is nullable, so a key absent from
 * the JSON stays null and can be told apart from an explicit false, zero or empty string. The
 * classes carry no logic or validation of their own.
 */
using System.Text.Json.Serialization;

namespace CydaRix.WindowsMtrService.Domain {

    /// <summary>
    /// Root of the tree. A nested model is created only when its key appears in the JSON; otherwise
    /// the property stays null, so code reading Devices, Theming or any other nested member must
    /// check for null before going deeper.
    /// </summary>
    public class SkypeSettingsModel {
        [JsonPropertyName("autoScreenShare")]
        public bool? AutoScreenShare { get; set; }

        [JsonPropertyName("hideMeetingName")]
        public bool? HideMeetingName { get; set; }

        [JsonPropertyName("autoExitMeetingEnabled")]
        public bool? AutoExitMeetingEnabled { get; set; }

        /// <summary>
        /// Volumes are plain nullable ints and no range is enforced here, so any integer in the
        /// JSON, negatives included, binds as given.
        /// </summary>
        [JsonPropertyName("audioRenderDefaultDeviceVolume")]
        public int? AudioRenderDefaultDeviceVolume { get; set; }

        [JsonPropertyName("audioRenderCommunicationDeviceVolume")]
        public int? AudioRenderCommunicationDeviceVolume { get; set; }

        [JsonPropertyName("teamsMeetingsEnabled")]
        public bool? TeamsMeetingsEnabled { get; set; }

        [JsonPropertyName("sfbMeetingEnabled")]
        public bool? SfbMeetingEnabled { get; set; }

        [JsonPropertyName("isTeamsDefaultClient")]
        public bool? IsTeamsDefaultClient { get; set; }

        [JsonPropertyName("requirePasscodeForAllTeamsMeetings")]
        public bool? RequirePasscodeForAllTeamsMeetings { get; set; }

        [JsonPropertyName("requirePasscodeForAllPrivateTeamsMeetings")]
        public bool? RequirePasscodeForAllPrivateTeamsMeetings { get; set; }

        [JsonPropertyName("webExMeetingsEnabled")]
        public bool? WebExMeetingsEnabled { get; set; }

        [JsonPropertyName("zoomMeetingsEnabled")]
        public bool? ZoomMeetingsEnabled { get; set; }

        [JsonPropertyName("blueJeansMeetingsEnabled")]
        public bool? BlueJeansMeetingsEnabled { get; set; }

        /// <summary>
        /// Goes with the two custom display strings below, but the three are independent
        /// properties, so the strings can be present while this flag is null or false.
        /// </summary>
        [JsonPropertyName("useCustomInfoForThirdPartyMeetings")]
        public bool? UseCustomInfoForThirdPartyMeetings { get; set; }

        [JsonPropertyName("customDisplayNameForThirdPartyMeetings")]
        public string? CustomDisplayNameForThirdPartyMeetings { get; set; }

        [JsonPropertyName("customDisplayEmailForThirdPartyMeetings")]
        public string? CustomDisplayEmailForThirdPartyMeetings { get; set; }

        [JsonPropertyName("bluetoothAdvertisementEnabled")]
        public bool? BluetoothAdvertisementEnabled { get; set; }

        [JsonPropertyName("autoAcceptProximateMeetingInvitations")]
        public bool? AutoAcceptProximateMeetingInvitations { get; set; }

        [JsonPropertyName("allowRoomRemoteEnabled")]
        public bool? AllowRoomRemoteEnabled { get; set; }

        [JsonPropertyName("roomQRcodeEnabled")]
        public bool? RoomQRcodeEnabled { get; set; }

        [JsonPropertyName("qrCodeAutoAcceptProximateMeetingInvitations")]
        public bool? QRCodeAutoAcceptProximateMeetingInvitations { get; set; }

        [JsonPropertyName("dualScreenMode")]
        public bool? DualScreenMode { get; set; }

        [JsonPropertyName("duplicateIngestDefault")]
        public bool? DuplicateIngestDefault { get; set; }

        [JsonPropertyName("disableTeamsAudioSharing")]
        public bool? DisableTeamsAudioSharing { get; set; }

        [JsonPropertyName("enableRoomCapacityNotification")]
        public bool? EnableRoomCapacityNotification { get; set; }

        [JsonPropertyName("frontRowEnabled")]
        public bool? FrontRowEnabled { get; set; }

        /// <summary>
        /// Video size and panel defaults are free strings, not enums, so any text is accepted and
        /// no set of valid names is checked in this class.
        /// </summary>
        [JsonPropertyName("frontRowVideoSize")]
        public string? FrontRowVideoSize { get; set; }

        [JsonPropertyName("frontRowPanelDefaults")]
        public string? FrontRowPanelDefaults { get; set; }

        /// <summary>
        /// Layout, experience and noise-suppression choices travel as raw integers; the model
        /// attaches no meaning or bounds to the numbers.
        /// </summary>
        [JsonPropertyName("singleFoRDefaultContentLayout")]
        public int? SingleFoRDefaultContentLayout { get; set; }

        [JsonPropertyName("defaultFoRExperience")]
        public int? DefaultFoRExperience { get; set; }

        [JsonPropertyName("showMeetingChat")]
        public bool? ShowMeetingChat { get; set; }

        [JsonPropertyName("openMeetingChatByDefault")]
        public bool? OpenMeetingChatByDefault { get; set; }

        [JsonPropertyName("prioritizeVideoParticipantsGallery")]
        public bool? PrioritizeVideoParticipantsGallery { get; set; }

        [JsonPropertyName("hideMeForAllLayouts")]
        public bool? HideMeForAllLayouts { get; set; }

        [JsonPropertyName("enablePublicPreview")]
        public bool? EnablePublicPreview { get; set; }

        [JsonPropertyName("noiseSuppressionDefault")]
        public int? NoiseSuppressionDefault { get; set; }

        [JsonPropertyName("roomLanguageSwitchEnabled")]
        public bool? RoomLanguageSwitchEnabled { get; set; }

        [JsonPropertyName("sendFeedbackToPMP")]
        public bool? SendFeedbackToPMP { get; set; }

        [JsonPropertyName("removeFoRCalendar")]
        public bool? RemoveFoRCalendar { get; set; }

        [JsonPropertyName("enableResolutionAndScalingSetting")]
        public bool? EnableResolutionAndScalingSetting { get; set; }

        [JsonPropertyName("enableDeviceEndToEndEncryption")]
        public bool? EnableDeviceEndToEndEncryption { get; set; }

        [JsonPropertyName("splitVideoLayoutsDisabled")]
        public bool? SplitVideoLayoutsDisabled { get; set; }

        /// <summary>
        /// Nested account object with the sign-in address and password as strings; it is null when
        /// the key is missing.
        /// </summary>
        [JsonPropertyName("userAccount")]
        public UserAccountModel? UserAccount { get; set; }

        [JsonPropertyName("devices")]
        public DevicesModel? Devices { get; set; }

        [JsonPropertyName("theming")]
        public ThemingModel? Theming { get; set; }

        [JsonPropertyName("sendLogs")]
        public SendLogsModel? SendLogs { get; set; }

        [JsonPropertyName("coordinatedMeetings")]
        public CoordinatedMeetingsModel? CoordinatedMeetings { get; set; }

        /// <summary>
        /// Main and extended displays share DisplaySettingsModel, so changing that class changes
        /// the shape of both keys at once.
        /// </summary>
        [JsonPropertyName("mainFoRDisplay")]
        public DisplaySettingsModel? MainFoRDisplay { get; set; }

        [JsonPropertyName("extendedFoRDisplay")]
        public DisplaySettingsModel? ExtendedFoRDisplay { get; set; }

        /// <summary>
        /// Unlike the other members, this one has an initializer. When the key is missing,
        /// deserialization leaves the initial false in place, but an explicit JSON null still sets
        /// it to null, so readers must handle all three states.
        /// </summary>
        [JsonPropertyName("overwriteExistingConfiguration")]
        public bool? OverwriteExistingConfiguration { get; set; } = false;
    }

    public class UserAccountModel {
        [JsonPropertyName("skypeSignInAddress")]
        public string? SkypeSignInAddress { get; set; }

        [JsonPropertyName("password")]
        public string? Password { get; set; }
    }

    public class DevicesModel {
        [JsonPropertyName("microphoneForCommunication")]
        public string? MicrophoneForCommunication { get; set; }

        [JsonPropertyName("speakerForCommunication")]
        public string? SpeakerForCommunication { get; set; }

        [JsonPropertyName("defaultSpeaker")]
        public string? DefaultSpeaker { get; set; }

        [JsonPropertyName("contentCameraId")]
        public string? ContentCameraId { get; set; }

        [JsonPropertyName("contentCameraEnhancement")]
        public bool? ContentCameraEnhancement { get; set; }

        [JsonPropertyName("contentCameraInverted")]
        public bool? ContentCameraInverted { get; set; }
    }

    public class ThemingModel {
        [JsonPropertyName("themeName")]
        public string? ThemeName { get; set; }

        [JsonPropertyName("customBackgroundMainFoRDisplay")]
        public string? CustomBackgroundMainFoRDisplay { get; set; }

        [JsonPropertyName("customBackgroundExtendedFoRDisplay")]
        public string? CustomBackgroundExtendedFoRDisplay { get; set; }

        [JsonPropertyName("customBackgroundConsole")]
        public string? CustomBackgroundConsole { get; set; }

        [JsonPropertyName("customThemeImageUrl")]
        public string? CustomThemeImageUrl { get; set; }
    }

    public class SendLogsModel {
        [JsonPropertyName("emailAddressForLogsAndFeedback")]
        public string? EmailAddressForLogsAndFeedback { get; set; }

        [JsonPropertyName("sendLogsAndFeedback")]
        public bool? SendLogsAndFeedback { get; set; }
    }

    public class CoordinatedMeetingsModel {
        [JsonPropertyName("enabled")]
        public bool? Enabled { get; set; }

        /// <summary>
        /// Trusted accounts arrive as one string rather than a list; this class does not split it
        /// into separate accounts.
        /// </summary>
        [JsonPropertyName("trustedAccounts")]
        public string? TrustedAccounts { get; set; }

        [JsonPropertyName("settings")]
        public CoordinatedMeetingSettingsModel? Settings { get; set; }
    }

    /// <summary>
    /// Groups the audio, video and whiteboard switches, each using the same two-flag shape defined
    /// below.
    /// </summary>
    public class CoordinatedMeetingSettingsModel {
        [JsonPropertyName("audio")]
        public MeetingSettingModel? Audio { get; set; }

        [JsonPropertyName("video")]
        public MeetingSettingModel? Video { get; set; }

        [JsonPropertyName("whiteboard")]
        public MeetingSettingModel? Whiteboard { get; set; }
    }

    public class MeetingSettingModel {
        /// <summary>
        /// The JSON key is "default", a C# keyword; the attribute maps that key onto the property
        /// named Default.
        /// </summary>
        [JsonPropertyName("default")]
        public bool? Default { get; set; }

        [JsonPropertyName("enabled")]
        public bool? Enabled { get; set; }
    }

    public class DisplaySettingsModel {
        [JsonPropertyName("resolution")]
        public string? Resolution { get; set; }

        /// <summary>
        /// Resolution is free text while Scaling is a nullable int; neither is parsed or checked
        /// here.
        /// </summary>
        [JsonPropertyName("scaling")]
        public int? Scaling { get; set; }
    }
}
