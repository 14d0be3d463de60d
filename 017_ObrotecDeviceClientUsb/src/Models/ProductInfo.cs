using MessagePack;

namespace Obrotec.Device.Client.Usb.Models;

/// <summary>Container object for product info, including camera product info.</summary>
[MessagePackObject]
public record ProductInfo
{
   /// <summary>App version</summary>
   /// <example>2.0.0</example>
   [Key("app_version")]
   public string AppVersion { get; set; } = "";

   /// <summary>
   /// Defaults to false, so a message without this key reads as autozoom off rather than failing.
   /// </summary>
   [Key("autozoom_enabled")]
   public bool AutozoomEnabled { get; set; } = false;

   [Key("autozoom_mode")]
   public string AutozoomMode { get; set; } = "";

   [Key("face_based_exposure_enabled")]
   public bool FaceBasedExposureEnabled { get; set; } = false;

   /// <summary>
   /// Defaults to an empty string when absent, never null.
   /// </summary>
   [Key("serial")]
   public string Serial { get; set; } = "";

   /// <summary>
   /// Not initialised, so this is null whenever the message lacks "ptz_presets"; check before use.
   /// </summary>
   [Key("ptz_presets")]
   public PtzPresets PtzPresets { get; set; }

   [Key("color_presets")]
   public ColorPresets ColorPresets { get; set; }

   /// <summary>Deprecated in favor of State.</summary>
   /// <value>Deprecated in favor of State.</value>
   [Key("camera-mode")]
   public string? CameraMode { get; set; }

   /// <summary>Deprecated in favor of State.</summary>
   /// <value>Deprecated in favor of State.</value>
   [Key("camera-mode-factory")]
   public string? CameraModeFactory { get; set; }

   /// <summary>Version of camera software</summary>
   /// <example>3.22.0</example>
   [Key("camera-version")]
   public string? CameraVersion { get; set; }

   /// <summary>
   /// Nullable, so it stays null when the message has no "bac_fsbl" entry, unlike the string fields
   /// above, which default to empty.
   /// </summary>
   [Key("bac_fsbl")]
   public BacFsbl? BacFsbl { get; set; }

   /// <summary>The current camera state</summary>
   /// <example>dev_debug</example>
   [Key("state")]
   public string? State { get; set; }
}
