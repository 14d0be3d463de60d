/*
 * Builds an XML settings document with a `SkypeSettings` root from values gathered through chained
 * setter calls, and returns it as an XDocument, a string or a file. The setters only write into
 * one private model. `Build` then reads that model and emits an element only for values that were
 * set, so unset options leave no trace in the output. Flat options become direct children of the
 * root. Grouped options, such as devices, theming, logs, coordinated meetings and displays, become
 * nested elements, and these are added after all flat options in a fixed order. Setters may be
 * called in any order and any number of times before `Build`.
 */
using System.Xml.Linq;

namespace CydaRix.WindowsMtrService.Domain;

/// <summary>
/// Fluent builder: each setter returns this same instance so calls chain, and the last call for a
/// given option wins.
/// </summary>
public class SkypeSettingsBuilder
{
    /// <summary>
    /// `EnabledAttribute` is written as an attribute both on `CoordinatedMeetings` and on each
    /// meeting-setting child; `DefaultAttribute` appears only on the meeting-setting children.
    /// </summary>
    private const string EnabledAttribute = "enabled";
    private const string DefaultAttribute = "default";

    /// <summary>
    /// The single mutable state shared by every setter, `GetModel` and `Build`; a null or unset
    /// member means "emit nothing" for that option.
    /// </summary>
    private readonly SkypeSettingsModel _settings = new();

    /// <summary>
    /// Flat setters store the value as given, so passing null clears an option set earlier. For
    /// example, `SetAutoScreenShare(true)` followed by `SetAutoScreenShare(null)` leaves no
    /// `AutoScreenShare` element in the output.
    /// </summary>
    public SkypeSettingsBuilder SetAutoScreenShare(bool? value) { _settings.AutoScreenShare = value; return this; }
    public SkypeSettingsBuilder SetHideMeetingName(bool? value) { _settings.HideMeetingName = value; return this; }
    public SkypeSettingsBuilder SetAutoExitMeetingEnabled(bool? value) { _settings.AutoExitMeetingEnabled = value; return this; }
    public SkypeSettingsBuilder SetAudioRenderDefaultDeviceVolume(int? value) { _settings.AudioRenderDefaultDeviceVolume = value; return this; }
    public SkypeSettingsBuilder SetAudioRenderCommunicationDeviceVolume(int? value) { _settings.AudioRenderCommunicationDeviceVolume = value; return this; }
    public SkypeSettingsBuilder SetTeamsMeetingsEnabled(bool? value) { _settings.TeamsMeetingsEnabled = value; return this; }
    public SkypeSettingsBuilder SetSfbMeetingEnabled(bool? value) { _settings.SfbMeetingEnabled = value; return this; }
    public SkypeSettingsBuilder SetIsTeamsDefaultClient(bool? value) { _settings.IsTeamsDefaultClient = value; return this; }
    public SkypeSettingsBuilder SetRequirePasscodeForAllTeamsMeetings(bool? value) { _settings.RequirePasscodeForAllTeamsMeetings = value; return this; }
    public SkypeSettingsBuilder SetRequirePasscodeForAllPrivateTeamsMeetings(bool? value) { _settings.RequirePasscodeForAllPrivateTeamsMeetings = value; return this; }
    public SkypeSettingsBuilder SetWebExMeetingsEnabled(bool? value) { _settings.WebExMeetingsEnabled = value; return this; }
    public SkypeSettingsBuilder SetZoomMeetingsEnabled(bool? value) { _settings.ZoomMeetingsEnabled = value; return this; }
    public SkypeSettingsBuilder SetBlueJeansMeetingsEnabled(bool? value) { _settings.BlueJeansMeetingsEnabled = value; return this; }
    public SkypeSettingsBuilder SetUseCustomInfoForThirdPartyMeetings(bool? value) { _settings.UseCustomInfoForThirdPartyMeetings = value; return this; }
    /// <summary>
    /// String options are stored without checks; any non-null string, including an empty one, later
    /// yields an element.
    /// </summary>
    public SkypeSettingsBuilder SetCustomDisplayNameForThirdPartyMeetings(string? value) { _settings.CustomDisplayNameForThirdPartyMeetings = value; return this; }
    public SkypeSettingsBuilder SetCustomDisplayEmailForThirdPartyMeetings(string? value) { _settings.CustomDisplayEmailForThirdPartyMeetings = value; return this; }
    public SkypeSettingsBuilder SetBluetoothAdvertisementEnabled(bool? value) { _settings.BluetoothAdvertisementEnabled = value; return this; }
    public SkypeSettingsBuilder SetAutoAcceptProximateMeetingInvitations(bool? value) { _settings.AutoAcceptProximateMeetingInvitations = value; return this; }
    public SkypeSettingsBuilder SetAllowRoomRemoteEnabled(bool? value) { _settings.AllowRoomRemoteEnabled = value; return this; }
    public SkypeSettingsBuilder SetRoomQRcodeEnabled(bool? value) { _settings.RoomQRcodeEnabled = value; return this; }
    public SkypeSettingsBuilder SetQRCodeAutoAcceptProximateMeetingInvitations(bool? value) { _settings.QRCodeAutoAcceptProximateMeetingInvitations = value; return this; }
    public SkypeSettingsBuilder SetDualScreenMode(bool? value) { _settings.DualScreenMode = value; return this; }
    public SkypeSettingsBuilder SetDuplicateIngestDefault(bool? value) { _settings.DuplicateIngestDefault = value; return this; }
    public SkypeSettingsBuilder SetDisableTeamsAudioSharing(bool? value) { _settings.DisableTeamsAudioSharing = value; return this; }
    public SkypeSettingsBuilder SetEnableRoomCapacityNotification(bool? value) { _settings.EnableRoomCapacityNotification = value; return this; }
    public SkypeSettingsBuilder SetFrontRowEnabled(bool? value) { _settings.FrontRowEnabled = value; return this; }
    public SkypeSettingsBuilder SetFrontRowVideoSize(string? value) { _settings.FrontRowVideoSize = value; return this; }
    public SkypeSettingsBuilder SetFrontRowPanelDefaults(string? value) { _settings.FrontRowPanelDefaults = value; return this; }
    public SkypeSettingsBuilder SetSingleFoRDefaultContentLayout(int? value) { _settings.SingleFoRDefaultContentLayout = value; return this; }
    public SkypeSettingsBuilder SetDefaultFoRExperience(int? value) { _settings.DefaultFoRExperience = value; return this; }
    public SkypeSettingsBuilder SetShowMeetingChat(bool? value) { _settings.ShowMeetingChat = value; return this; }
    public SkypeSettingsBuilder SetOpenMeetingChatByDefault(bool? value) { _settings.OpenMeetingChatByDefault = value; return this; }
    public SkypeSettingsBuilder SetPrioritizeVideoParticipantsGallery(bool? value) { _settings.PrioritizeVideoParticipantsGallery = value; return this; }
    public SkypeSettingsBuilder SetHideMeForAllLayouts(bool? value) { _settings.HideMeForAllLayouts = value; return this; }
    public SkypeSettingsBuilder SetEnablePublicPreview(bool? value) { _settings.EnablePublicPreview = value; return this; }
    public SkypeSettingsBuilder SetNoiseSuppressionDefault(int? value) { _settings.NoiseSuppressionDefault = value; return this; }
    public SkypeSettingsBuilder SetRoomLanguageSwitchEnabled(bool? value) { _settings.RoomLanguageSwitchEnabled = value; return this; }
    public SkypeSettingsBuilder SetSendFeedbackToPMP(bool? value) { _settings.SendFeedbackToPMP = value; return this; }
    public SkypeSettingsBuilder SetRemoveFoRCalendar(bool? value) { _settings.RemoveFoRCalendar = value; return this; }
    public SkypeSettingsBuilder SetEnableResolutionAndScalingSetting(bool? value) { _settings.EnableResolutionAndScalingSetting = value; return this; }
    public SkypeSettingsBuilder SetEnableDeviceEndToEndEncryption(bool? value) { _settings.EnableDeviceEndToEndEncryption = value; return this; }
    public SkypeSettingsBuilder SetSplitVideoLayoutsDisabled(bool? value) { _settings.SplitVideoLayoutsDisabled = value; return this; }

    /// <summary>
    /// Creates the `UserAccount` group only when at least one argument is non-null. Each call that
    /// creates it replaces any earlier account rather than merging with it.
    /// </summary>
    public SkypeSettingsBuilder SetUserAccount(string? signInAddress, string? password)
    {
        // When both arguments are null the existing group is left alone, so this setter cannot
        // remove an account set by an earlier call.
        if (signInAddress is not null || password is not null)
            _settings.UserAccount = new UserAccountModel { SkypeSignInAddress = signInAddress, Password = password };
        return this;
    }

    /// <summary>
    /// All device arguments default to null, so callers can pass just the ones they need by name.
    /// </summary>
    public SkypeSettingsBuilder SetDevices(
        string? microphoneForCommunication = null,
        string? speakerForCommunication = null,
        string? defaultSpeaker = null,
        string? contentCameraId = null,
        bool? contentCameraEnhancement = null,
        bool? contentCameraInverted = null)
    {
        // A group is created only if some argument carries a value. An all-null call is a no-op,
        // which keeps the output free of an empty `Devices` element.
        if (microphoneForCommunication is not null || speakerForCommunication is not null ||
            defaultSpeaker is not null || contentCameraId is not null ||
            contentCameraEnhancement.HasValue || contentCameraInverted.HasValue)
        {
            // The whole group is replaced, not merged. `SetDevices(defaultSpeaker: "A")` followed
            // by `SetDevices(contentCameraId: "B")` leaves only `ContentCameraId` set, because
            // `DefaultSpeaker` is reset to null.
            _settings.Devices = new DevicesModel
            {
                MicrophoneForCommunication = microphoneForCommunication,
                SpeakerForCommunication = speakerForCommunication,
                DefaultSpeaker = defaultSpeaker,
                ContentCameraId = contentCameraId,
                ContentCameraEnhancement = contentCameraEnhancement,
                ContentCameraInverted = contentCameraInverted
            };
        }
        return this;
    }

    /// <summary>
    /// Follows the same rule as `SetDevices`: the group is created only if at least one argument is
    /// non-null, and each creating call replaces the previous theming group as a whole.
    /// </summary>
    public SkypeSettingsBuilder SetTheming(
        string? themeName = null,
        string? customBackgroundMainFoRDisplay = null,
        string? customBackgroundExtendedFoRDisplay = null,
        string? customBackgroundConsole = null,
        string? customThemeImageUrl = null)
    {
        if (themeName is not null || customBackgroundMainFoRDisplay is not null ||
            customBackgroundExtendedFoRDisplay is not null || customBackgroundConsole is not null ||
            customThemeImageUrl is not null)
        {
            _settings.Theming = new ThemingModel
            {
                ThemeName = themeName,
                CustomBackgroundMainFoRDisplay = customBackgroundMainFoRDisplay,
                CustomBackgroundExtendedFoRDisplay = customBackgroundExtendedFoRDisplay,
                CustomBackgroundConsole = customBackgroundConsole,
                CustomThemeImageUrl = customThemeImageUrl
            };
        }
        return this;
    }

    /// <summary>
    /// Creates the `SendLogs` group when either the address is non-null or the flag has a value. An
    /// explicit false counts as a value and is emitted as `false`.
    /// </summary>
    public SkypeSettingsBuilder SetSendLogs(string? emailAddress, bool? sendLogsAndFeedback)
    {
        if (emailAddress is not null || sendLogsAndFeedback.HasValue)
            _settings.SendLogs = new SendLogsModel { EmailAddressForLogsAndFeedback = emailAddress, SendLogsAndFeedback = sendLogsAndFeedback };
        return this;
    }

    /// <summary>
    /// This overload takes an already built settings object; the other overload assembles that
    /// object from separate audio, video and whiteboard entries and then calls this one.
    /// </summary>
    public SkypeSettingsBuilder SetCoordinatedMeetings(
        bool? enabled = null,
        string? trustedAccounts = null,
        CoordinatedMeetingSettingsModel? settings = null)
    {
        // A settings object passed here is stored even if all three of its entries are null. In
        // that case `Build` writes an empty `Settings` element.
        if (enabled.HasValue || trustedAccounts is not null || settings is not null)
            _settings.CoordinatedMeetings = new CoordinatedMeetingsModel
            {
                Enabled = enabled,
                TrustedAccounts = trustedAccounts,
                Settings = settings
            };
        return this;
    }

    /// <summary>
    /// Naming any of `audio`, `video` or `whiteboard` in a call selects this overload.
    /// </summary>
    public SkypeSettingsBuilder SetCoordinatedMeetings(
        bool? enabled = null,
        string? trustedAccounts = null,
        MeetingSettingModel? audio = null,
        MeetingSettingModel? video = null,
        MeetingSettingModel? whiteboard = null)
    {
        CoordinatedMeetingSettingsModel? coordinatedSettings = null;
        // The settings wrapper is made only when at least one entry is supplied. Otherwise null is
        // passed on, so no `Settings` element appears unless `enabled` or `trustedAccounts` alone
        // created the group.
        if (audio is not null || video is not null || whiteboard is not null)
            coordinatedSettings = new CoordinatedMeetingSettingsModel { Audio = audio, Video = video, Whiteboard = whiteboard };
        return SetCoordinatedMeetings(enabled, trustedAccounts, coordinatedSettings);
    }

    /// <summary>
    /// Builds the main display group when a resolution or scaling is given. A scaling of 0 still
    /// counts, because only `HasValue` is tested.
    /// </summary>
    public SkypeSettingsBuilder SetMainFoRDisplay(string? resolution = null, int? scaling = null)
    {
        if (resolution is not null || scaling.HasValue)
            _settings.MainFoRDisplay = new DisplaySettingsModel { Resolution = resolution, Scaling = scaling };
        return this;
    }

    /// <summary>
    /// Mirrors `SetMainFoRDisplay` but fills the separate extended-display group; the two groups
    /// never share an instance.
    /// </summary>
    public SkypeSettingsBuilder SetExtendedFoRDisplay(string? resolution = null, int? scaling = null)
    {
        if (resolution is not null || scaling.HasValue)
            _settings.ExtendedFoRDisplay = new DisplaySettingsModel { Resolution = resolution, Scaling = scaling };
        return this;
    }

    /// <summary>
    /// Returns the live model, not a copy, so changes made through it show up in any later `Build`.
    /// </summary>
    public SkypeSettingsModel GetModel() => _settings;

    /// <summary>
    /// Each call builds a fresh tree from the current model state. The builder can therefore be
    /// called again after further setter calls, and earlier documents are not affected.
    /// </summary>
    public XDocument Build()
    {
        // All output hangs under this single root element, which is emitted even when no option
        // was set. In that case the document is just an empty `SkypeSettings` element.
        var root = new XElement("SkypeSettings");

        // This call order fixes the element order in the output: flat options first, then user
        // account, devices, theming, logs, coordinated meetings, main display and extended
        // display, regardless of the order the setters were called.
        AddSimpleProperties(root);
        AddUserAccount(root);
        AddDevices(root);
        AddTheming(root);
        AddSendLogs(root);
        AddCoordinatedMeetings(root);
        AddMainFoRDisplay(root);
        AddExtendedFoRDisplay(root);

        // The declaration is attached to the document object. `Save` writes it, but
        // `XDocument.ToString` leaves it out.
        return new XDocument(
            new XDeclaration("1.0", "utf-8", null),
            root);
    }

    /// <summary>
    /// Emits the flat options in the order listed here, choosing the bool, int or string helper
    /// according to each option's type. Options that are still null are skipped inside the helpers.
    /// </summary>
    private void AddSimpleProperties(XElement root)
    {
        AddBoolProperty(root, "AutoScreenShare", _settings.AutoScreenShare);
        AddBoolProperty(root, "HideMeetingName", _settings.HideMeetingName);
        AddBoolProperty(root, "AutoExitMeetingEnabled", _settings.AutoExitMeetingEnabled);
        AddIntProperty(root, "AudioRenderDefaultDeviceVolume", _settings.AudioRenderDefaultDeviceVolume);
        AddIntProperty(root, "AudioRenderCommunicationDeviceVolume", _settings.AudioRenderCommunicationDeviceVolume);
        AddBoolProperty(root, "TeamsMeetingsEnabled", _settings.TeamsMeetingsEnabled);
        AddBoolProperty(root, "SfbMeetingEnabled", _settings.SfbMeetingEnabled);
        AddBoolProperty(root, "IsTeamsDefaultClient", _settings.IsTeamsDefaultClient);
        AddBoolProperty(root, "RequirePasscodeForAllTeamsMeetings", _settings.RequirePasscodeForAllTeamsMeetings);
        AddBoolProperty(root, "RequirePasscodeForAllPrivateTeamsMeetings", _settings.RequirePasscodeForAllPrivateTeamsMeetings);
        AddBoolProperty(root, "WebExMeetingsEnabled", _settings.WebExMeetingsEnabled);
        AddBoolProperty(root, "ZoomMeetingsEnabled", _settings.ZoomMeetingsEnabled);
        AddBoolProperty(root, "BlueJeansMeetingsEnabled", _settings.BlueJeansMeetingsEnabled);
        AddBoolProperty(root, "UseCustomInfoForThirdPartyMeetings", _settings.UseCustomInfoForThirdPartyMeetings);
        AddStringProperty(root, "CustomDisplayNameForThirdPartyMeetings", _settings.CustomDisplayNameForThirdPartyMeetings);
        AddStringProperty(root, "CustomDisplayEmailForThirdPartyMeetings", _settings.CustomDisplayEmailForThirdPartyMeetings);
        AddBoolProperty(root, "BluetoothAdvertisementEnabled", _settings.BluetoothAdvertisementEnabled);
        AddBoolProperty(root, "AutoAcceptProximateMeetingInvitations", _settings.AutoAcceptProximateMeetingInvitations);
        AddBoolProperty(root, "AllowRoomRemoteEnabled", _settings.AllowRoomRemoteEnabled);
        AddBoolProperty(root, "RoomQRcodeEnabled", _settings.RoomQRcodeEnabled);
        AddBoolProperty(root, "QRCodeAutoAcceptProximateMeetingInvitations", _settings.QRCodeAutoAcceptProximateMeetingInvitations);
        AddBoolProperty(root, "DualScreenMode", _settings.DualScreenMode);
        AddBoolProperty(root, "DuplicateIngestDefault", _settings.DuplicateIngestDefault);
        AddBoolProperty(root, "DisableTeamsAudioSharing", _settings.DisableTeamsAudioSharing);
        AddBoolProperty(root, "EnableRoomCapacityNotification", _settings.EnableRoomCapacityNotification);
        AddBoolProperty(root, "FrontRowEnabled", _settings.FrontRowEnabled);
        AddStringProperty(root, "FrontRowVideoSize", _settings.FrontRowVideoSize);
        AddStringProperty(root, "FrontRowPanelDefaults", _settings.FrontRowPanelDefaults);
        AddIntProperty(root, "SingleFoRDefaultContentLayout", _settings.SingleFoRDefaultContentLayout);
        AddIntProperty(root, "DefaultFoRExperience", _settings.DefaultFoRExperience);
        AddBoolProperty(root, "ShowMeetingChat", _settings.ShowMeetingChat);
        AddBoolProperty(root, "OpenMeetingChatByDefault", _settings.OpenMeetingChatByDefault);
        AddBoolProperty(root, "PrioritizeVideoParticipantsGallery", _settings.PrioritizeVideoParticipantsGallery);
        AddBoolProperty(root, "HideMeForAllLayouts", _settings.HideMeForAllLayouts);
        AddBoolProperty(root, "EnablePublicPreview", _settings.EnablePublicPreview);
        AddIntProperty(root, "NoiseSuppressionDefault", _settings.NoiseSuppressionDefault);
        AddBoolProperty(root, "RoomLanguageSwitchEnabled", _settings.RoomLanguageSwitchEnabled);
        AddBoolProperty(root, "SendFeedbackToPMP", _settings.SendFeedbackToPMP);
        AddBoolProperty(root, "RemoveFoRCalendar", _settings.RemoveFoRCalendar);
        AddBoolProperty(root, "EnableResolutionAndScalingSetting", _settings.EnableResolutionAndScalingSetting);
        AddBoolProperty(root, "EnableDeviceEndToEndEncryption", _settings.EnableDeviceEndToEndEncryption);
        AddBoolProperty(root, "SplitVideoLayoutsDisabled", _settings.SplitVideoLayoutsDisabled);
    }

    /// <summary>
    /// Adds a child element only for non-null text. `XElement` escapes characters such as `&amp;`
    /// and `&lt;` when the XML is written.
    /// </summary>
    private static void AddStringProperty(XElement root, string name, string? value)
    {
        if (value is not null)
            root.Add(new XElement(name, value));
    }

    /// <summary>
    /// `bool.ToString` yields `True` or `False`, which is lowercased to `true` or `false` so the
    /// value matches XML boolean spelling. Null adds nothing.
    /// </summary>
    private static void AddBoolProperty(XElement root, string name, bool? value)
    {
        if (value.HasValue)
            root.Add(new XElement(name, value.Value.ToString().ToLowerInvariant()));
    }

    /// <summary>
    /// The int is passed to `XElement` as is, which formats it invariantly; for example, a volume
    /// of 75 becomes
    /// `&lt;AudioRenderDefaultDeviceVolume&gt;75&lt;/AudioRenderDefaultDeviceVolume&gt;`. No range
    /// is enforced, so negative values are written too.
    /// </summary>
    private static void AddIntProperty(XElement root, string name, int? value)
    {
        if (value.HasValue)
            root.Add(new XElement(name, value.Value));
    }

    /// <summary>
    /// Writes `UserAccount` with a child for each non-null field. The password is written as plain
    /// element text.
    /// </summary>
    private void AddUserAccount(XElement root)
    {
        if (_settings.UserAccount is null) return;

        var element = new XElement("UserAccount");
        if (_settings.UserAccount.SkypeSignInAddress is not null)
            element.Add(new XElement("SkypeSignInAddress", _settings.UserAccount.SkypeSignInAddress));
        if (_settings.UserAccount.Password is not null)
            element.Add(new XElement("Password", _settings.UserAccount.Password));
        root.Add(element);
    }

    /// <summary>
    /// Each device field becomes its own child, in a fixed order. The two camera flags use the same
    /// lowercase bool form as the flat options.
    /// </summary>
    private void AddDevices(XElement root)
    {
        if (_settings.Devices is null) return;

        var element = new XElement("Devices");
        if (_settings.Devices.MicrophoneForCommunication is not null)
            element.Add(new XElement("MicrophoneForCommunication", _settings.Devices.MicrophoneForCommunication));
        if (_settings.Devices.SpeakerForCommunication is not null)
            element.Add(new XElement("SpeakerForCommunication", _settings.Devices.SpeakerForCommunication));
        if (_settings.Devices.DefaultSpeaker is not null)
            element.Add(new XElement("DefaultSpeaker", _settings.Devices.DefaultSpeaker));
        if (_settings.Devices.ContentCameraId is not null)
            element.Add(new XElement("ContentCameraId", _settings.Devices.ContentCameraId));
        // Uses `HasValue` rather than a null check because this is a nullable bool, so an explicit
        // false is still emitted.
        if (_settings.Devices.ContentCameraEnhancement.HasValue)
            element.Add(new XElement("ContentCameraEnhancement", _settings.Devices.ContentCameraEnhancement.Value.ToString().ToLowerInvariant()));
        if (_settings.Devices.ContentCameraInverted.HasValue)
            element.Add(new XElement("ContentCameraInverted", _settings.Devices.ContentCameraInverted.Value.ToString().ToLowerInvariant()));
        root.Add(element);
    }

    /// <summary>
    /// Copies each non-null theming string into a child element named after its field.
    /// </summary>
    private void AddTheming(XElement root)
    {
        if (_settings.Theming is null) return;

        var element = new XElement("Theming");
        if (_settings.Theming.ThemeName is not null)
            element.Add(new XElement("ThemeName", _settings.Theming.ThemeName));
        if (_settings.Theming.CustomBackgroundMainFoRDisplay is not null)
            element.Add(new XElement("CustomBackgroundMainFoRDisplay", _settings.Theming.CustomBackgroundMainFoRDisplay));
        if (_settings.Theming.CustomBackgroundExtendedFoRDisplay is not null)
            element.Add(new XElement("CustomBackgroundExtendedFoRDisplay", _settings.Theming.CustomBackgroundExtendedFoRDisplay));
        if (_settings.Theming.CustomBackgroundConsole is not null)
            element.Add(new XElement("CustomBackgroundConsole", _settings.Theming.CustomBackgroundConsole));
        if (_settings.Theming.CustomThemeImageUrl is not null)
            element.Add(new XElement("CustomThemeImageUrl", _settings.Theming.CustomThemeImageUrl));
        root.Add(element);
    }

    /// <summary>
    /// Writes the log address as text and the send flag as lowercase `true` or `false`, each only
    /// when present.
    /// </summary>
    private void AddSendLogs(XElement root)
    {
        if (_settings.SendLogs is null) return;

        var element = new XElement("SendLogs");
        if (_settings.SendLogs.EmailAddressForLogsAndFeedback is not null)
            element.Add(new XElement("EmailAddressForLogsAndFeedback", _settings.SendLogs.EmailAddressForLogsAndFeedback));
        if (_settings.SendLogs.SendLogsAndFeedback.HasValue)
            element.Add(new XElement("SendLogsAndFeedback", _settings.SendLogs.SendLogsAndFeedback.Value.ToString().ToLowerInvariant()));
        root.Add(element);
    }

    /// <summary>
    /// Unlike the other groups, the on/off state is written as an attribute on the group element
    /// itself, for example `&lt;CoordinatedMeetings enabled="true"&gt;`, while the trusted accounts
    /// become a child element.
    /// </summary>
    private void AddCoordinatedMeetings(XElement root)
    {
        if (_settings.CoordinatedMeetings is null) return;

        var element = new XElement("CoordinatedMeetings");
        // `SetAttributeValue` adds or overwrites the attribute, so the element never carries two
        // `enabled` attributes.
        if (_settings.CoordinatedMeetings.Enabled.HasValue)
            element.SetAttributeValue(EnabledAttribute, _settings.CoordinatedMeetings.Enabled.Value.ToString().ToLowerInvariant());
        if (_settings.CoordinatedMeetings.TrustedAccounts is not null)
            element.Add(new XElement("TrustedAccounts", _settings.CoordinatedMeetings.TrustedAccounts));

        // Audio, Video and Whiteboard are nested under one `Settings` child, in that order.
        // Entries that are null are skipped individually.
        if (_settings.CoordinatedMeetings.Settings is not null)
        {
            var settings = new XElement("Settings");
            AddMeetingSetting(settings, "Audio", _settings.CoordinatedMeetings.Settings.Audio);
            AddMeetingSetting(settings, "Video", _settings.CoordinatedMeetings.Settings.Video);
            AddMeetingSetting(settings, "Whiteboard", _settings.CoordinatedMeetings.Settings.Whiteboard);
            element.Add(settings);
        }
        root.Add(element);
    }

    /// <summary>
    /// Emits one meeting-setting element carrying only attributes. For example, `Default` true with
    /// `Enabled` false gives `&lt;Audio default="true" enabled="false" /&gt;`. If both flags are
    /// null an empty element is still added, because only the setting itself is checked for null.
    /// </summary>
    private static void AddMeetingSetting(XElement settings, string elementName, MeetingSettingModel? setting)
    {
        if (setting is null) return;

        var element = new XElement(elementName);
        // The attribute is written only when this flag has a value, using the same lowercase bool
        // text as everywhere else.
        if (setting.Default.HasValue)
            element.SetAttributeValue(DefaultAttribute, setting.Default.Value.ToString().ToLowerInvariant());
        if (setting.Enabled.HasValue)
            element.SetAttributeValue(EnabledAttribute, setting.Enabled.Value.ToString().ToLowerInvariant());
        settings.Add(element);
    }

    /// <summary>
    /// Child names carry the display prefix, such as `MainFoRDisplayResolution` and
    /// `MainFoRDisplayScaling`, not bare `Resolution` or `Scaling`.
    /// </summary>
    private void AddMainFoRDisplay(XElement root)
    {
        if (_settings.MainFoRDisplay is null) return;

        var element = new XElement("MainFoRDisplay");
        if (_settings.MainFoRDisplay.Resolution is not null)
            element.Add(new XElement("MainFoRDisplayResolution", _settings.MainFoRDisplay.Resolution));
        if (_settings.MainFoRDisplay.Scaling.HasValue)
            element.Add(new XElement("MainFoRDisplayScaling", _settings.MainFoRDisplay.Scaling.Value));
        root.Add(element);
    }

    /// <summary>
    /// Same layout as the main display, but with `ExtendedFoRDisplay`-prefixed child names read
    /// from the separate extended model.
    /// </summary>
    private void AddExtendedFoRDisplay(XElement root)
    {
        if (_settings.ExtendedFoRDisplay is null) return;

        var element = new XElement("ExtendedFoRDisplay");
        if (_settings.ExtendedFoRDisplay.Resolution is not null)
            element.Add(new XElement("ExtendedFoRDisplayResolution", _settings.ExtendedFoRDisplay.Resolution));
        if (_settings.ExtendedFoRDisplay.Scaling.HasValue)
            element.Add(new XElement("ExtendedFoRDisplayScaling", _settings.ExtendedFoRDisplay.Scaling.Value));
        root.Add(element);
    }

    /// <summary>
    /// Rebuilds the document on each call. Because `XDocument.ToString` is used, the returned text
    /// is indented and has no XML declaration.
    /// </summary>
    public string BuildToString() => Build().ToString();

    /// <summary>
    /// Rebuilds and writes the document, including its declaration, to the given path through
    /// `XDocument.Save`. Any I/O exception from `Save` propagates to the caller.
    /// </summary>
    public void SaveToFile(string filePath) => Build().Save(filePath);
}
