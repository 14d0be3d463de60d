/*
 * Takes a JSON settings model over two authorized POST endpoints and turns it into Teams Rooms
 * settings XML. One endpoint writes the XML to a configured path and the other only returns it.
 * Both call CreateBuilderFromModel, which copies the fields that are set onto a new
 * SkypeSettingsBuilder, simple values first and nested sections second. This means a preview and a
 * saved file for the same request come from the same mapping. The target path is read from the
 * TeamsConfig:DefaultPath configuration key when the controller is constructed, with a built-in
 * default path when that key is missing.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using CydaRix.WindowsMtrService.Domain;

namespace CydaRix.WindowsMtrService.BackgroundWorker.Controllers;

/// <summary>
/// Controller for managing Teams for Rooms configuration
/// </summary>
[ApiController]
[Route("api/[controller]")]
[Authorize]
public class TeamsConfigController : ControllerBase
{
    private readonly ILogger<TeamsConfigController> _logger;
    private readonly IConfiguration _configuration;
    /// <summary>
    /// Set once in the constructor and not changed afterwards. Every directory check,
    /// file-existence check and write in CreateConfig uses this single path, so all requests to
    /// this instance target the same file.
    /// </summary>
    private readonly string _defaultConfigPath;

    /// <summary>
    /// Initializes a new instance of TeamsConfigController
    /// </summary>
    public TeamsConfigController(ILogger<TeamsConfigController> logger, IConfiguration configuration)
    {
        _logger = logger;
        _configuration = configuration;
        
        // Default configuration path from Teams for Rooms
        _defaultConfigPath = _configuration["TeamsConfig:DefaultPath"] 
            ?? "C:\\Users\\Skype\\AppData\\Local\\Packages\\Microsoft.SkypeRoomSystem_8wekyb3d8bbwe\\LocalState\\SkypeSettings.xml";
    }

    /// <summary>
    /// Creates a Teams for Rooms configuration file from a model
    /// </summary>
    /// <param name="settings">Teams settings model as JSON</param>
    /// <returns>Response with file path and generated XML</returns>
    [HttpPost]
    [ProducesResponseType(typeof(CreateConfigResponse), 200)]
    [ProducesResponseType(typeof(CreateConfigResponse), 400)]
    [ProducesResponseType(typeof(CreateConfigResponse), 500)]
    public IActionResult CreateConfig([FromBody] SkypeSettingsModel settings)
    {
        try
        {
            // Stops a null model before it reaches the builder. The 400 uses the same
            // CreateConfigResponse shape as the other outcomes of this action.
            if (settings == null)
            {
                return BadRequest(new CreateConfigResponse { Error = "No settings provided" });
            }

            // Create builder from model
            var builder = CreateBuilderFromModel(settings);

            // Generate XML
            var xml = builder.BuildToString();
            
            // Ensure the directory exists
            var directory = Path.GetDirectoryName(_defaultConfigPath);
            // Directory.CreateDirectory also creates any missing parent folders. The check is
            // skipped when GetDirectoryName yields null or empty, for example for a bare file
            // name.
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Check if overwrite is not allowed and file exists
            if (!(settings.OverwriteExistingConfiguration ?? false) && System.IO.File.Exists(_defaultConfigPath))
            {
                // A null OverwriteExistingConfiguration counts as false, so by default an existing
                // file is kept. This case returns 200 with Error set rather than an error status,
                // so callers must inspect Error to notice that nothing was written. Example:
                // overwrite omitted and the file present leads here, and the file stays untouched.
                return Ok(new CreateConfigResponse 
                { 
                    Error = "Configuration file already exists. Reboot the system to apply the existing configuration, or set overwrite to true to overwrite the existing configuration."
                });
            }
            
            // Save the XML to file (only if overwrite is allowed or file doesn't exist)
            builder.SaveToFile(_defaultConfigPath);

            // Reached only after SaveToFile returns without throwing, so this log line marks a
            // completed write.
            _logger.LogInformation("Teams configuration saved to {FilePath}", _defaultConfigPath);

            // Return the file path and XML
            var response = new CreateConfigResponse
            {
                Message = "Configuration file created successfully",
                FilePath = _defaultConfigPath,
                Xml = xml
            };

            // Echoes the XML string built before the write, together with the path that was
            // written.
            return Ok(response);
        }
        catch (Exception ex)
        {
            // Any exception raised after the null check ends up here, including I/O or access
            // errors from creating the directory or saving the file.
            _logger.LogError(ex, "Error creating Teams configuration");
            // The exception message is returned in Details, so callers see the underlying reason
            // for the failure.
            return StatusCode(500, new CreateConfigResponse 
            { 
                Error = "Failed to create configuration file",
                Details = ex.Message 
            });
        }
    }

    /// <summary>
    /// Generates XML preview without saving to file
    /// </summary>
    /// <param name="settings">Teams settings model</param>
    /// <returns>XML string</returns>
    [HttpPost("preview")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(400)]
    public IActionResult PreviewConfig([FromBody] SkypeSettingsModel settings)
    {
        try
        {
            if (settings == null)
            {
                // Unlike CreateConfig, this action reports errors as an anonymous object with
                // lowercase error and details members.
                return BadRequest(new { error = "Settings model is required" });
            }

            // Create builder from model
            var builder = CreateBuilderFromModel(settings);

            // Build to XML string without saving
            var xml = builder.BuildToString();

            // Wraps the XML in an object with an xml property and writes nothing to disk, so
            // previews can be repeated with no side effects.
            return Ok(new { xml });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error previewing Teams configuration");
            // Any failure while building the model or producing the XML becomes a 500 response
            // carrying the exception message.
            return StatusCode(500, new { error = "Failed to generate configuration", details = ex.Message });
        }
    }

    /// <summary>
    /// Shared by both actions so that preview and save produce their XML through the same mapping.
    /// </summary>
    private static SkypeSettingsBuilder CreateBuilderFromModel(SkypeSettingsModel settings)
    {
        // A fresh builder is created for each call, so values from one request never carry into
        // another.
        var builder = new SkypeSettingsBuilder();

        // Top-level values are applied before the nested sections. Keep this order when adding
        // fields that the two steps might both touch.
        ApplySimpleProperties(builder, settings);
        ApplyNestedSections(builder, settings);

        return builder;
    }

    /// <summary>
    /// Calls each setter only when the model supplies a value: HasValue for nullable values and a
    /// non-null check for reference values. Absent fields leave the builder as it was. Example: a
    /// body containing only ZoomMeetingsEnabled=true makes exactly one call, to
    /// SetZoomMeetingsEnabled.
    /// </summary>
    private static void ApplySimpleProperties(SkypeSettingsBuilder builder, SkypeSettingsModel settings)
    {
        // Core settings
        if (settings.AutoScreenShare.HasValue)
            builder.SetAutoScreenShare(settings.AutoScreenShare);
        
        if (settings.HideMeetingName.HasValue)
            builder.SetHideMeetingName(settings.HideMeetingName);
        
        if (settings.AutoExitMeetingEnabled.HasValue)
            builder.SetAutoExitMeetingEnabled(settings.AutoExitMeetingEnabled);
        
        if (settings.AudioRenderDefaultDeviceVolume.HasValue)
            builder.SetAudioRenderDefaultDeviceVolume(settings.AudioRenderDefaultDeviceVolume);
        
        if (settings.AudioRenderCommunicationDeviceVolume.HasValue)
            builder.SetAudioRenderCommunicationDeviceVolume(settings.AudioRenderCommunicationDeviceVolume);

        // Teams settings
        if (settings.TeamsMeetingsEnabled.HasValue)
            builder.SetTeamsMeetingsEnabled(settings.TeamsMeetingsEnabled);
        
        if (settings.SfbMeetingEnabled.HasValue)
            builder.SetSfbMeetingEnabled(settings.SfbMeetingEnabled);
        
        if (settings.IsTeamsDefaultClient.HasValue)
            builder.SetIsTeamsDefaultClient(settings.IsTeamsDefaultClient);
        
        if (settings.RequirePasscodeForAllTeamsMeetings.HasValue)
            builder.SetRequirePasscodeForAllTeamsMeetings(settings.RequirePasscodeForAllTeamsMeetings);
        
        if (settings.RequirePasscodeForAllPrivateTeamsMeetings.HasValue)
            builder.SetRequirePasscodeForAllPrivateTeamsMeetings(settings.RequirePasscodeForAllPrivateTeamsMeetings);

        // Third-party settings
        if (settings.WebExMeetingsEnabled.HasValue)
            builder.SetWebExMeetingsEnabled(settings.WebExMeetingsEnabled);
        
        if (settings.ZoomMeetingsEnabled.HasValue)
            builder.SetZoomMeetingsEnabled(settings.ZoomMeetingsEnabled);
        
        if (settings.BlueJeansMeetingsEnabled.HasValue)
            builder.SetBlueJeansMeetingsEnabled(settings.BlueJeansMeetingsEnabled);
        
        if (settings.UseCustomInfoForThirdPartyMeetings.HasValue)
            builder.SetUseCustomInfoForThirdPartyMeetings(settings.UseCustomInfoForThirdPartyMeetings);
        
        // This check is for null only, so an empty string is still forwarded to the setter.
        if (settings.CustomDisplayNameForThirdPartyMeetings != null)
            builder.SetCustomDisplayNameForThirdPartyMeetings(settings.CustomDisplayNameForThirdPartyMeetings);
        
        if (settings.CustomDisplayEmailForThirdPartyMeetings != null)
            builder.SetCustomDisplayEmailForThirdPartyMeetings(settings.CustomDisplayEmailForThirdPartyMeetings);

        // Room features
        if (settings.BluetoothAdvertisementEnabled.HasValue)
            builder.SetBluetoothAdvertisementEnabled(settings.BluetoothAdvertisementEnabled);
        
        if (settings.AutoAcceptProximateMeetingInvitations.HasValue)
            builder.SetAutoAcceptProximateMeetingInvitations(settings.AutoAcceptProximateMeetingInvitations);
        
        if (settings.AllowRoomRemoteEnabled.HasValue)
            builder.SetAllowRoomRemoteEnabled(settings.AllowRoomRemoteEnabled);
        
        if (settings.RoomQRcodeEnabled.HasValue)
            builder.SetRoomQRcodeEnabled(settings.RoomQRcodeEnabled);
        
        if (settings.QRCodeAutoAcceptProximateMeetingInvitations.HasValue)
            builder.SetQRCodeAutoAcceptProximateMeetingInvitations(settings.QRCodeAutoAcceptProximateMeetingInvitations);
        
        if (settings.DualScreenMode.HasValue)
            builder.SetDualScreenMode(settings.DualScreenMode);
        
        if (settings.DuplicateIngestDefault.HasValue)
            builder.SetDuplicateIngestDefault(settings.DuplicateIngestDefault);
        
        if (settings.DisableTeamsAudioSharing.HasValue)
            builder.SetDisableTeamsAudioSharing(settings.DisableTeamsAudioSharing);
        
        if (settings.EnableRoomCapacityNotification.HasValue)
            builder.SetEnableRoomCapacityNotification(settings.EnableRoomCapacityNotification);

        // Features
        if (settings.FrontRowEnabled.HasValue)
            builder.SetFrontRowEnabled(settings.FrontRowEnabled);
        
        // FrontRowVideoSize is tested against null rather than HasValue, like the other
        // reference-typed values.
        if (settings.FrontRowVideoSize != null)
            builder.SetFrontRowVideoSize(settings.FrontRowVideoSize);
        
        // The same null-only rule applies here, so an empty FrontRowPanelDefaults value is still
        // forwarded.
        if (settings.FrontRowPanelDefaults != null)
            builder.SetFrontRowPanelDefaults(settings.FrontRowPanelDefaults);
        
        if (settings.SingleFoRDefaultContentLayout.HasValue)
            builder.SetSingleFoRDefaultContentLayout(settings.SingleFoRDefaultContentLayout);
        
        if (settings.DefaultFoRExperience.HasValue)
            builder.SetDefaultFoRExperience(settings.DefaultFoRExperience);
        
        if (settings.ShowMeetingChat.HasValue)
            builder.SetShowMeetingChat(settings.ShowMeetingChat);
        
        if (settings.OpenMeetingChatByDefault.HasValue)
            builder.SetOpenMeetingChatByDefault(settings.OpenMeetingChatByDefault);
        
        if (settings.PrioritizeVideoParticipantsGallery.HasValue)
            builder.SetPrioritizeVideoParticipantsGallery(settings.PrioritizeVideoParticipantsGallery);
        
        if (settings.HideMeForAllLayouts.HasValue)
            builder.SetHideMeForAllLayouts(settings.HideMeForAllLayouts);
        
        if (settings.EnablePublicPreview.HasValue)
            builder.SetEnablePublicPreview(settings.EnablePublicPreview);
        
        if (settings.NoiseSuppressionDefault.HasValue)
            builder.SetNoiseSuppressionDefault(settings.NoiseSuppressionDefault);
        
        if (settings.RoomLanguageSwitchEnabled.HasValue)
            builder.SetRoomLanguageSwitchEnabled(settings.RoomLanguageSwitchEnabled);
        
        if (settings.SendFeedbackToPMP.HasValue)
            builder.SetSendFeedbackToPMP(settings.SendFeedbackToPMP);
        
        if (settings.RemoveFoRCalendar.HasValue)
            builder.SetRemoveFoRCalendar(settings.RemoveFoRCalendar);
        
        if (settings.EnableResolutionAndScalingSetting.HasValue)
            builder.SetEnableResolutionAndScalingSetting(settings.EnableResolutionAndScalingSetting);
        
        if (settings.EnableDeviceEndToEndEncryption.HasValue)
            builder.SetEnableDeviceEndToEndEncryption(settings.EnableDeviceEndToEndEncryption);
        
        if (settings.SplitVideoLayoutsDisabled.HasValue)
            builder.SetSplitVideoLayoutsDisabled(settings.SplitVideoLayoutsDisabled);
    }

    /// <summary>
    /// Each section is applied only when its object is present. Inside a present section, the
    /// individual members are passed through unchecked, so the builder receives null for any member
    /// the request left out.
    /// </summary>
    private static void ApplyNestedSections(SkypeSettingsBuilder builder, SkypeSettingsModel settings)
    {
        // Apply UserAccount section
        if (settings.UserAccount != null)
        {
            // The sign-in address and the password are forwarded together, whether or not either
            // one is null.
            builder.SetUserAccount(settings.UserAccount.SkypeSignInAddress, settings.UserAccount.Password);
        }

        // Apply Devices section
        if (settings.Devices != null)
        {
            // All six device members go in one call, so a partially filled Devices object still
            // passes nulls for the members it omits.
            builder.SetDevices(
                settings.Devices.MicrophoneForCommunication,
                settings.Devices.SpeakerForCommunication,
                settings.Devices.DefaultSpeaker,
                settings.Devices.ContentCameraId,
                settings.Devices.ContentCameraEnhancement,
                settings.Devices.ContentCameraInverted);
        }

        // Apply Theming section
        if (settings.Theming != null)
        {
            builder.SetTheming(
                settings.Theming.ThemeName,
                settings.Theming.CustomBackgroundMainFoRDisplay,
                settings.Theming.CustomBackgroundExtendedFoRDisplay,
                settings.Theming.CustomBackgroundConsole,
                settings.Theming.CustomThemeImageUrl);
        }

        // Apply SendLogs section
        if (settings.SendLogs != null)
        {
            builder.SetSendLogs(
                settings.SendLogs.EmailAddressForLogsAndFeedback,
                settings.SendLogs.SendLogsAndFeedback);
        }

        // Apply CoordinatedMeetings section
        if (settings.CoordinatedMeetings != null)
        {
            // The null-conditional access means a CoordinatedMeetings section without Settings
            // passes null for audio, video and whiteboard instead of throwing.
            builder.SetCoordinatedMeetings(
                settings.CoordinatedMeetings.Enabled,
                settings.CoordinatedMeetings.TrustedAccounts,
                settings.CoordinatedMeetings.Settings?.Audio,
                settings.CoordinatedMeetings.Settings?.Video,
                settings.CoordinatedMeetings.Settings?.Whiteboard);
        }

        // Apply MainFoRDisplay section
        if (settings.MainFoRDisplay != null)
        {
            // Resolution and scaling for the main display are applied together in a single call.
            builder.SetMainFoRDisplay(
                settings.MainFoRDisplay.Resolution,
                settings.MainFoRDisplay.Scaling);
        }

        // Apply ExtendedFoRDisplay section
        if (settings.ExtendedFoRDisplay != null)
        {
            // Mirrors the main-display call for the extended display. Each display is applied only
            // when its own section is present.
            builder.SetExtendedFoRDisplay(
                settings.ExtendedFoRDisplay.Resolution,
                settings.ExtendedFoRDisplay.Scaling);
        }
    }
}
