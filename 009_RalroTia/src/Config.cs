using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RalroTia.Extensions;
using Obrotec.Device.Discovery.IP.Models;
using RalroTia.Models;
using Obrotec.Device.Model;
using Obrotec.Resources;
using Obrotec.Sdk.Models;
using Microsoft.Extensions.Logging;

namespace RalroTia;

public class Config
{
  /// <summary>
  /// Created lazily on first use, so the in-memory provider exists before any property is read.
  /// SetProvider swaps the provider on this same shared instance afterwards.
  /// </summary>
  private static readonly Lazy<ISettings> AppSettings = new(
    () => Settings.Create(InMemorySettingProvider.Create()));

  /// <summary>Gets access to the application settings instance</summary>
  public static ISettings SettingsInstance => AppSettings.Value;

  /// <summary>Gets the AppSetting provider description</summary>
  /// <returns></returns>
  public static string GetProviderDescription()
  {
    return AppSettings.Value.GetProviderDescription();
  }

  /// <summary>
  /// Sets the AppSettings provider
  /// TestOnly
  /// </summary>
  /// <param name="provider"></param>
  public static void SetProvider(ISettingProvider provider)
  {
    AppSettings.Value.SetProvider(provider);
  }

  /// <summary>Gets the TelemetryLogLevel configuration value (default: LogLevel.None)</summary>
  public static LogLevel TelemetryLogLevel
  {
    // Parsing ignores case. An empty or unknown stored string gives LogLevel.None, which leaves
    // telemetry logging off.
    get => Enum.TryParse(TelemetryLogLevelString, true, out LogLevel value) ? value : LogLevel.None;
    set => TelemetryLogLevelString = value.ToString();
  }

  /// <summary>Gets the TelemetryBasicEnabled configuration value (default: true)</summary>
  public static bool TelemetryBasicEnabled
  {
    get => AppSettings.Value.GetBool(key: nameof(TelemetryBasicEnabled), defaultValue: true);
    set => AppSettings.Value.SetBool(key: nameof(TelemetryBasicEnabled), value: value);
  }

  /// <summary>Gets the TelemetryEventsEnabled configuration value (default: false)</summary>
  public static bool TelemetryEventsEnabled
  {
    get => AppSettings.Value.GetBool(key: nameof(TelemetryEventsEnabled), defaultValue: false);
    set => AppSettings.Value.SetBool(key: nameof(TelemetryEventsEnabled), value: value);
  }

  /// <summary>TelemetryLogLevel (as string) configuration value</summary>
  private static string TelemetryLogLevelString
  {
    // Stored under the public name "TelemetryLogLevel", so the text and enum properties share one
    // setting key.
    get => AppSettings.Value.GetString(nameof(TelemetryLogLevel), defaultValue: LogLevel.None.ToString());
    set => AppSettings.Value.SetString(key: nameof(TelemetryLogLevel), value: value);
  }

  /// <summary>Gets the UsbDeviceProxyEnabled configuration value (default: true)</summary>
  public static bool UsbDeviceProxyEnabled
  {
    // The environment variable can only turn the proxy off. Only a value that parses as true
    // disables it; "false", an unset variable or unparsable text leave the stored setting in
    // force.
    get =>
      AppSettings.Value.GetBool(key: nameof(UsbDeviceProxyEnabled), defaultValue: true) &&
      GetBoolEnvironmentVariable("DISABLE_USB_PROXY") != true;
    set => AppSettings.Value.SetBool(key: nameof(UsbDeviceProxyEnabled), value: value);
  }

  /// <summary>
  /// Gets the DiscoverLinkLocalOnly configuration value (default: true)
  /// Indicates whether discovery should only scan devices on the 169.254.0.0/24 subnet.
  /// </summary>
  public static bool DiscoverLinkLocalOnly
  {
    get => AppSettings.Value.GetBool(key: nameof(DiscoverLinkLocalOnly), defaultValue: true);
    set => AppSettings.Value.SetBool(key: nameof(DiscoverLinkLocalOnly), value: value);
  }

  /// <summary>
  /// Gets the DiscoverOnUsbToPoeNetworkOnly configuration value (default: true)
  /// Indicates whether discovery should only scan the network bridged by the usb to poe
  /// connection.
  /// This config assumes cameras are connected to the UsbToPoe on a camera port. If no cameras are
  /// found, discovery performs a full discovery.
  /// </summary>
  public static bool DiscoverOnUsbToPoeNetworkOnly
  {
    get => AppSettings.Value.GetBool(key: nameof(DiscoverOnUsbToPoeNetworkOnly), defaultValue: true);
    set => AppSettings.Value.SetBool(key: nameof(DiscoverOnUsbToPoeNetworkOnly), value: value);
  }

  /// <summary>
  /// Gets the DiscoveryProbeIntervalInSeconds configuration value (default: 5)
  /// Interval in seconds between discovery broadcast probes.
  /// </summary>
  public static int DiscoveryProbeIntervalInSeconds
  {
    get => AppSettings.Value.GetInt(key: nameof(DiscoveryProbeIntervalInSeconds), defaultValue: 5);
    set => AppSettings.Value.SetInt(key: nameof(DiscoveryProbeIntervalInSeconds), value: value);
  }

  /// <summary>
  /// Gets the DiscoveryPoeAssociationTimeout configuration value (default: 120000)
  /// Time in milliseconds to wait for UsbToPoeDevice association.
  /// </summary>
  public static int DiscoveryPoeAssociationTimeout
  {
    // 2 * 60 * 1000 = 120000 ms, which is two minutes.
    get => AppSettings.Value.GetInt(key: nameof(DiscoveryPoeAssociationTimeout), defaultValue: 2 * 60 * 1000);
    set => AppSettings.Value.SetInt(key: nameof(DiscoveryPoeAssociationTimeout), value: value);
  }

  /// <summary>
  /// Gets if service should add a dummy camera when a usb to POE's acc to poe mode is connect.
  /// Requires usb to poe 2.0.0 or later.
  /// </summary>
  public static bool AddDummyCameraOnUsbToPoeConnect
  {
    get => AppSettings.Value.GetBool(key: nameof(AddDummyCameraOnUsbToPoeConnect), defaultValue: true);
    set => AppSettings.Value.SetBool(key: nameof(AddDummyCameraOnUsbToPoeConnect), value: value);
  }

  /// <summary>Gets DiscoveryOptions based on other configuration values</summary>
  public static DiscoveryOptions DiscoveryOptions
  {
    get
    {
      // Either link-local restriction adds the IPv4 link-local filter (006 always receives
      // broadcasts and probes the local subnet, so those have no option there).
      return DiscoverLinkLocalOnly || DiscoverOnUsbToPoeNetworkOnly
        ? DiscoveryOptions.IPv4 | DiscoveryOptions.LinkLocalOnly
        : DiscoveryOptions.None;
    }
  }

  /// <summary>Time in ms to wait before removing a softdevice when the cam is taken offline.</summary>
  public static int RemoveSoftDeviceOnCamUnavailable
  {
    // 60 * 1000 = 60000 ms, which is one minute.
    get => AppSettings.Value.GetInt(nameof(RemoveSoftDeviceOnCamUnavailable), defaultValue: 60 * 1000);
    set => AppSettings.Value.SetInt(nameof(RemoveSoftDeviceOnCamUnavailable), value: value);
  }

  /// <summary>Interval in ms at which PTZ commands for a soft camera are sent; repeats within it are coalesced.</summary>
  public static int CommandThrottling
  {
    get => AppSettings.Value.GetInt(nameof(CommandThrottling), defaultValue: 100);
    set => AppSettings.Value.SetInt(nameof(CommandThrottling), value: value);
  }

  /// <summary>The days of the week to update.</summary>
  public static ISet<DayOfWeek> SoftwareUpdateDaysOfWeek
  {
    // An empty or unparsable setting gives an empty set of days.
    get => ConfigStringToEnumSet<DayOfWeek>(SoftwareUpdateDayOfWeekStrings ?? "");
    // Stored as day names joined by commas, for example "Monday,Friday", which
    // ConfigStringToEnumSet parses back. An empty set stores an empty string, which reads back as
    // an empty set.
    set => SoftwareUpdateDayOfWeekStrings = string.Join(",", value);
  }

  /// <summary>String representation of DaysOfWeek setting</summary>
  private static string SoftwareUpdateDayOfWeekStrings
  {
    get => AppSettings.Value.GetString(nameof(SoftwareUpdateDaysOfWeek), defaultValue: string.Empty);
    set => AppSettings.Value.SetString(key: nameof(SoftwareUpdateDaysOfWeek), value: value);
  }

  /// <summary>The hour of day to start update (3 = 3 a.m.)</summary>
  public static int SoftwareUpdateHourOfDay
  {
    get => AppSettings.Value.GetInt(key: nameof(SoftwareUpdateHourOfDay), defaultValue: 3);
    set => AppSettings.Value.SetInt(key: nameof(SoftwareUpdateHourOfDay), value: value);
  }

  /// <summary>Time interval in which update is randomly set to begin (in seconds, 50 minutes)</summary>
  public static int SoftwareUpdateRandomStartSeconds
  {
    // 50 * 60 = 3000 seconds, which is the 50 minute window.
    get => AppSettings.Value.GetInt(key: nameof(SoftwareUpdateRandomStartSeconds), defaultValue: 50 * 60);
    set => AppSettings.Value.SetInt(key: nameof(SoftwareUpdateRandomStartSeconds), value: value);
  }

  /// <summary>Gets the SoftwareUpdateOnStartup configuration value (default: false)</summary>
  /// <value>Set whether software should be checked or not when service is first started</value>
  public static bool SoftwareUpdateOnStartup
  {
    get => AppSettings.Value.GetBool(key: nameof(SoftwareUpdateOnStartup), defaultValue: false);
    set => AppSettings.Value.SetBool(key: nameof(SoftwareUpdateOnStartup), value: value);
  }

  /// <summary>The channel to upgrade software and firmware from (default value "ga").</summary>
  public static SoftwareUpdateChannel SoftwareUpdateChannel
  {
    // Parsing ignores case, so "ga", "GA" and "Ga" all match. An empty or unknown setting falls
    // back to GA.
    get => Enum.TryParse(SoftwareUpdateChannelStrings, true, out SoftwareUpdateChannel channel)
      ? channel
      : SoftwareUpdateChannel.GA;

    set => SoftwareUpdateChannelStrings = value.ToString();
  }

  /// <summary>String representation of SoftwareUpdateChannel setting</summary>
  private static string SoftwareUpdateChannelStrings
  {
    get => AppSettings.Value.GetString(nameof(SoftwareUpdateChannel), defaultValue: "");
    set => AppSettings.Value.SetString(key: nameof(SoftwareUpdateChannel), value: value);
  }

  /// <summary>Whether software update should be downloaded from WindowsUpdate (update.exe) or Firmware API.</summary>
  public static bool SoftwareUpdateWuSource
  {
    get => AppSettings.Value.GetBool(key: nameof(SoftwareUpdateWuSource), defaultValue: true);
    set => AppSettings.Value.SetBool(key: nameof(SoftwareUpdateWuSource), value: value);
  }

  /// <summary>The channel camera device firmware should be updated from.</summary>
  public static FirmwareChannel FirmwareUpdateChannel
  {
    // The switch has no default arm, so a channel value outside these six cases throws at run
    // time; None has no firmware channel and throws too (the updater checks for None first). A new
    // SoftwareUpdateChannel member needs a matching arm here.
    get => SoftwareUpdateChannel switch
    {
      SoftwareUpdateChannel.Beta => FirmwareChannel.Beta,
      SoftwareUpdateChannel.RC => FirmwareChannel.Rc,
      SoftwareUpdateChannel.Stable => FirmwareChannel.Stable,
      SoftwareUpdateChannel.GA => FirmwareChannel.GA,
      SoftwareUpdateChannel.Partner => FirmwareChannel.Partner,
      SoftwareUpdateChannel.None => throw new InvalidOperationException("Software update channel None has no firmware channel.")
    };
  }

  /// <summary>Whether to perform feature update/start on camera connect</summary>
  public static bool FeatureUpdateEnabled
  {
    get => AppSettings.Value.GetBool(nameof(FeatureUpdateEnabled), defaultValue: true);
    set => AppSettings.Value.SetBool(key: nameof(FeatureUpdateEnabled), value: value);
  }

  /// <summary>Primary certificate authority that issues the cameras' option certificates</summary>
  public static string CertificateAuthorityUrl
  {
    get => AppSettings.Value.GetString(nameof(CertificateAuthorityUrl), defaultValue: "https://public-ca.vendor.example/");
    set => AppSettings.Value.SetString(key: nameof(CertificateAuthorityUrl), value: value);
  }

  /// <summary>Certificate authority tried when the primary one cannot be reached</summary>
  public static string CertificateAuthorityAlternateUrl
  {
    get => AppSettings.Value.GetString(nameof(CertificateAuthorityAlternateUrl), defaultValue: "https://certificateauthority-api.vendor.example/");
    set => AppSettings.Value.SetString(key: nameof(CertificateAuthorityAlternateUrl), value: value);
  }

  /// <summary>Whether to enable or disable features with toggle properties on camera connect</summary>
  public static bool FeatureToggleOnCameraConnect
  {
    get => AppSettings.Value.GetBool(nameof(FeatureToggleOnCameraConnect), defaultValue: false);
    set => AppSettings.Value.SetBool(key: nameof(FeatureToggleOnCameraConnect), value: value);
  }

  /// <summary>
  /// Flag enum used to indicate which features toggles should be turned on or off on camera
  /// connect.
  /// </summary>
  public static CameraFeatureToggle FeatureToggles
  {
    get => ConfigStringToFlagsEnum<CameraFeatureToggle>(FeatureToggleStrings ?? "");
    // Enum.ToString on a Flags value already writes "A, B", so the stored text is comma separated
    // and reads back through ConfigStringToFlagsEnum. A zero value is stored as the name of its
    // zero member or as "0", and "0" parses back as zero.
    set => FeatureToggleStrings = string.Join(",", $"{value}");
  }

  /// <summary>String representation of FeatureToggles setting</summary>
  private static string FeatureToggleStrings
  {
    get => AppSettings.Value.GetString(nameof(FeatureToggles), defaultValue: string.Empty);
    set => AppSettings.Value.SetString(key: nameof(FeatureToggles), value: value);
  }

  /// <summary>The camera grpc request timeout in milliseconds.</summary>
  public static int CameraGrpcRequestTimeout
  {
    get => AppSettings.Value.GetInt(key: nameof(CameraGrpcRequestTimeout), defaultValue: 3000);
    set => AppSettings.Value.SetInt(key: nameof(CameraGrpcRequestTimeout), value: value);
  }

  /// <summary>Time in ms to check if camera is responsive over grpc.</summary>
  public static int CameraHeartbeatInterval
  {
    get => AppSettings.Value.GetInt(key: nameof(CameraHeartbeatInterval), defaultValue: 10000);
    set => AppSettings.Value.SetInt(key: nameof(CameraHeartbeatInterval), value: value);
  }

  /// <summary>Delay in reestablishing or establishing a new stream</summary>
  public static TimeSpan StreamReconnectDelay
  {
    // The number passed is the default for GetTimeSpan; the summary gives no unit, and the RTSP
    // defaults below use the same form.
    get => AppSettings.Value.GetTimeSpan(key: nameof(StreamReconnectDelay), defaultValue: 3000);
    set => AppSettings.Value.SetTimeSpan(key: nameof(StreamReconnectDelay), value: value);
  }

  /// <summary>Port number used to listen to grpc</summary>
  public static int ServiceGrpcPort
  {
    get => AppSettings.Value.GetInt(key: nameof(ServiceGrpcPort), defaultValue: 30051);
    set => AppSettings.Value.SetInt(key: nameof(ServiceGrpcPort), value: value);
  }

  /// <summary>Rtsp Port number</summary>
  public static int RtspPort
  {
    get => AppSettings.Value.GetInt(key: nameof(RtspPort), defaultValue: 554);
    set => AppSettings.Value.SetInt(key: nameof(RtspPort), value: value);
  }

  /// <summary>Rtsp connection timeout</summary>
  public static TimeSpan RtspConnectTimeout
  {
    get => AppSettings.Value.GetTimeSpan(key: nameof(RtspConnectTimeout), defaultValue: 7_000);
    set => AppSettings.Value.SetTimeSpan(key: nameof(RtspConnectTimeout), value: value);
  }

  /// <summary>Rtsp frame timeout</summary>
  public static TimeSpan RtspFrameTimeout
  {
    get => AppSettings.Value.GetTimeSpan(key: nameof(RtspFrameTimeout), defaultValue: 2_000);
    set => AppSettings.Value.SetTimeSpan(key: nameof(RtspFrameTimeout), value: value);
  }

  /// <summary>Rtsp cancel timeout</summary>
  public static TimeSpan RtspCancelTimeout
  {
    get => AppSettings.Value.GetTimeSpan(key: nameof(RtspCancelTimeout), defaultValue: 1_000);
    set => AppSettings.Value.SetTimeSpan(key: nameof(RtspCancelTimeout), value: value);
  }

  /// <summary>Rtsp sample rate for calculating speaker volume</summary>
  public static int SpeakerVolumeSampleRate
  {
    get => AppSettings.Value.GetInt(key: nameof(SpeakerVolumeSampleRate), defaultValue: 12);
    set => AppSettings.Value.SetInt(key: nameof(SpeakerVolumeSampleRate), value: value);
  }

  /// <summary>Number of samples to calculate speaker volume over</summary>
  /// <remarks>Larger sample size results in a more precise speaker volume calculation
  /// (excluding background noise) though will take longer to get a measurement.</remarks>
  public static int SpeakerVolumeSampleSize
  {
    get => AppSettings.Value.GetInt(key: nameof(SpeakerVolumeSampleSize), defaultValue: 4);
    set => AppSettings.Value.SetInt(key: nameof(SpeakerVolumeSampleSize), value: value);
  }

  /// <summary>Gets last connected camera device model for given usb to poe serial</summary>
  /// <remarks>Called by GetCamera([usbToPoeSerial: ...]) extension methods.<br/>
  /// Config value is stored with id "LastCameraModel@PoE_{usbToPoeSerial}"</remarks>
  /// <param name="usbToPoeSerial">usbToPoe device serial</param>
  /// <returns>The last connected camera device model</returns>
  public static DeviceModel GetLastCameraModel(string usbToPoeSerial)
  {
    // A blank serial would make a key shared by every adapter, so it is rejected. The same check
    // guards the other per-adapter methods.
    if (string.IsNullOrWhiteSpace(usbToPoeSerial))
      throw new ArgumentNullException(nameof(usbToPoeSerial));

    // Whitespace is removed from the serial so the key has none. Serials that differ only in
    // whitespace map to the same key.
    string typeString = AppSettings.Value.GetString(
      $"LastCameraModel@PoE_{usbToPoeSerial.ReplaceWhitespace()}",
      defaultValue: string.Empty);

    // Parsing here is case sensitive, and empty or unknown text gives DeviceModel.Unknown.
    return Enum.TryParse(typeString, out DeviceModel type) ? type : DeviceModel.Unknown;
  }

  /// <summary>Sets last connected camera device model for given usb to poe serial</summary>
  /// <remarks>Called by SaveCameraPortMapping(...) only.<br/>
  /// Config value is stored with id "LastCameraModel@PoE_{usbToPoeSerial}"</remarks>
  /// <param name="usbToPoeSerial">usbToPoe device serial</param>
  /// <param name="value">last connected camera device model</param>
  public static void SetLastCameraModel(string usbToPoeSerial, DeviceModel value)
  {
    if (string.IsNullOrWhiteSpace(usbToPoeSerial))
      throw new ArgumentNullException(nameof(usbToPoeSerial));

    // Writes only when the value changes, which skips needless writes to the settings provider.
    if (value != GetLastCameraModel(usbToPoeSerial))
    {
      // None is stored as an empty string, which GetLastCameraModel reads back as None.
      string typeString = value == DeviceModel.Unknown ? string.Empty : value.ToString();
      AppSettings.Value.SetString(
        $"LastCameraModel@PoE_{usbToPoeSerial.ReplaceWhitespace()}",
        typeString);
    }
  }

  /// <summary>Gets last connected camera serial for given usb to poe serial</summary>
  /// <remarks>Called by GetCamera([usbToPoeSerial: ...]) extension methods.<br/>
  /// Config value is stored with id "LastCameraSerial@PoE_{usbToPoeSerial}"</remarks>
  /// <param name="usbToPoeSerial">usbToPoe device serial</param>
  /// <returns>The last connected camera device serial</returns>
  public static string GetLastCameraSerial(string usbToPoeSerial)
  {
    if (string.IsNullOrWhiteSpace(usbToPoeSerial))
      throw new ArgumentNullException(nameof(usbToPoeSerial));

    return AppSettings.Value.GetString(
      $"LastCameraSerial@PoE_{usbToPoeSerial.ReplaceWhitespace()}",
      defaultValue: string.Empty);
  }

  /// <summary>Sets last connected camera serial for given usb to poe serial</summary>
  /// <remarks>Called by SaveCameraPortMapping(...) only.<br/>
  /// Config value is stored with id "LastCameraSerial@PoE_{usbToPoeSerial}"</remarks>
  /// <param name="usbToPoeSerial">usbToPoe device serial</param>
  /// <param name="value">last connected camera device serial</param>
  public static void SetLastCameraSerial(string usbToPoeSerial, string value)
  {
    if (string.IsNullOrWhiteSpace(usbToPoeSerial))
      throw new ArgumentNullException(nameof(usbToPoeSerial));

    // Comparison is ordinal and case sensitive, so a change of case alone still triggers a write.
    if (value != GetLastCameraSerial(usbToPoeSerial))
    {
      AppSettings.Value.SetString(
        $"LastCameraSerial@PoE_{usbToPoeSerial.ReplaceWhitespace()}",
        value);
    }
  }

  /// <summary>Gets the UserPTZEnabled configuration value (default: true)</summary>
  public static bool UserPTZEnabled
  {
    get => AppSettings.Value.GetBool(key: nameof(UserPTZEnabled), defaultValue: true);
    set => AppSettings.Value.SetBool(key: nameof(UserPTZEnabled), value: value);
  }


  #region ConfigEnumConvert Methods

  /// <summary>Converts a flags enum defined comma separated config string to an enum flags instance</summary>
  /// <param name="value">Comma separated string representation of enum such as: "withvoice, withmanualcontrol"</param>
  /// <param name="separator">Optional separator char(s) which to use. Defaults to ',' or '|'</param>
  /// <typeparam name="T">Enum to return</typeparam>
  /// <returns>Enum value flags</returns>
  /// <exception cref="ArgumentException">If enum isn't flags enum</exception>
  public static T ConfigStringToFlagsEnum<T>(string value, params char[] separator)
    where T : Enum, IConvertible
  {
    // The OR aggregation only makes sense for Flags enums, so other enums are rejected up front
    // rather than combined into values that were never defined.
    if (!typeof(T).IsDefined(typeof(FlagsAttribute), false))
      throw new ArgumentException(typeof(T).Name + " is not a Flags enumeration.");

    // Combines every parsed flag into one value with bitwise OR, for example "Zoom, Speaker" gives
    // Zoom | Speaker. DefaultIfEmpty supplies 0 when nothing parses, so an empty or unrecognized
    // string yields the zero value of T instead of Aggregate throwing on an empty sequence. The
    // int cast assumes T fits in Int32.
    return (T)(object)ConfigStringToEnumSet<T>(value, separator)
      .Select(v => v.ToInt32(CultureInfo.InvariantCulture))
      .DefaultIfEmpty()
      .Aggregate((x, y) => x | y);
  }

  /// <summary>Converts enum config string to a set of distinct enum values</summary>
  /// <remarks>Helper method used to convert semicolon or comma separated enum config strings to an enum set, or
  /// optional enum <see cref="OrderedListOfFlags{T}"/>. The original string can contain any arbitrary
  /// characters as long they are not a valid enum value, trimmed first and enum is valid.
  ///
  /// Given string: "withVoice, MNC,     Speaker |Zoom," will result in result set: WithVoice | WithManualControl |
  /// Speaker | Zoom"</remarks>
  /// <param name="value">Enum values separated by separators: "withvoice, withmanualcontrol|speaker,zoom"</param>
  /// <param name="separator">Optional separator.</param>
  /// <typeparam name="T">Enum type</typeparam>
  /// <returns>Combined</returns>
  public static ISet<T> ConfigStringToEnumSet<T>(string value, params char[] separator) where T : Enum, IConvertible
  {
    // A null string gives an empty set rather than throwing, which lets callers pass stored values
    // that may be absent.
    if (value == null!)
      return new HashSet<T>();

    // Without explicit separators both ',' and '|' split the text, so values written with either
    // separator, or a mix of both, are accepted.
    if (separator.Length == 0)
      separator = [',', '|'];

    // Tokens that fail to parse are dropped silently, not reported, and duplicates collapse in the
    // HashSet. Parsing ignores case and trims each token, so "withVoice" and " WITHVOICE " give
    // the same value. An empty string splits into one empty token, which fails to parse, so the
    // result is an empty set.
    return value.Split(separator)
      .Select(d => Enum.TryParse(typeof(T), d.Trim(), true, out object? v) ? v : null)
      .Where(d => d != null)
      .Cast<T>()
      .ToHashSet();
  }

  /// <summary>Gets ordered flags from Candidates provided</summary>
  /// <remarks>Calls <see cref="GetSetEnumFlags{T}"/> and OrderBy()</remarks>
  /// <param name="value">Enum value to act on</param>
  /// <typeparam name="T">Enum type</typeparam>
  /// <returns>List of flags of enum type requested</returns>
  public static IList<T> OrderedListOfFlags<T>(T value) where T : Enum, IConvertible
  {
    List<T> result = [];
    // Sorting by numeric value gives a stable order, from lowest bit to highest, whatever the
    // declaration order.
    result.AddRange(GetSetEnumFlags(value).OrderBy(v => v.ToInt32(CultureInfo.InvariantCulture)));
    return result;
  }

  /// <summary>Gets ordered flags found in flags enum value</summary>
  /// <remarks>Enum of T must be marked Flags attribute</remarks>
  /// <exception cref="ArgumentException">If enum isn't flags enum</exception>
  private static IEnumerable<T> GetSetEnumFlags<T>(T value) where T : Enum, IConvertible
  {
    if (!typeof(T).IsDefined(typeof(FlagsAttribute), false))
      throw new ArgumentException(typeof(T).Name + " is not a Flags enumeration.");

    // Enumerates the declared members of T, so bits set in value that belong to no member never
    // appear in the result.
    foreach (T candidate in Enum.GetValues(value.GetType()).Cast<T>())
    {
      // Skips the zero member, because HasFlag(0) is true for every value and would otherwise
      // always be reported. A composite member whose bits are all set in value is also yielded,
      // next to its single-bit parts.
      if (candidate.ToInt32(CultureInfo.InvariantCulture) != 0 && value.HasFlag(candidate))
        yield return candidate;
    }
  }

  #endregion

  #region Helpers Methods

  /// <summary>Get value of specified Environment Variable from current user's context</summary>
  /// <remarks>Given name "foo_bar", search order: user -> process -> machine. The order prioritizes
  /// user level config and is convenient during debug ('process' not available after launch).</remarks>
  /// <param name="name">The name of the environment variable.</param>
  /// <returns>The value of the environment variable specified by name.</returns>
  private static bool? GetBoolEnvironmentVariable(string name)
  {
    // The first target that defines the variable wins, even if its value does not parse, so an
    // unparsable user-level value hides a valid process or machine value.
    string? eVar = Environment.GetEnvironmentVariable(name, EnvironmentVariableTarget.User)
                   ?? Environment.GetEnvironmentVariable(name, EnvironmentVariableTarget.Process)
                   ?? Environment.GetEnvironmentVariable(name, EnvironmentVariableTarget.Machine);
    // Returns null for a missing or unparsable value, so callers can tell "not set" apart from
    // false.
    return (bool?)(eVar is not null && bool.TryParse(eVar, out bool rv) ? rv : null);
  }

  #endregion
}
