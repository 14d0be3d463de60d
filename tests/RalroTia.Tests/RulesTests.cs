/*
 * Tests update scheduling in SoftwareUpdater, command coalescing in ThrottleCommandManager, and
 * settings read and written through the static Config. Config's values and provider are
 * process-wide, so a test that sets them changes what later tests see. ConfigTests therefore puts
 * an in-memory provider back when it is done.
 */
using Obrotec.Resources;
using RalroTia.Logging;
using RalroTia.Models;
using RalroTia.Services;

namespace RalroTia.Tests;

public class UpdateScheduleTests
{
    private static readonly DateTime Saturday10 = new(2026, 12, 12, 10, 0, 0);

    [Fact]
    public void Next_update_is_the_next_allowed_day_at_the_hour()
    {
        // Only Monday is allowed, so from Saturday 10:00 the search passes Saturday and Sunday and
        // lands on Monday at 03:00, two days later.
        var next = SoftwareUpdater.GetNextUpdateTime(new HashSet<DayOfWeek> { DayOfWeek.Monday }, 3, 0, Saturday10);
        Assert.Equal(new DateTime(2026, 12, 14, 3, 0, 0), next);
    }

    [Fact]
    public void Inside_the_hour_the_update_starts_from_now_with_a_delay_kept_within_the_hour()
    {
        var after = new DateTime(2026, 12, 14, 3, 20, 30);
        for (var i = 0; i < 50; i++)
        {
            // An empty day set allows every day. At 03:20:30 a start delay of up to 3000 s could
            // reach 04:10:30, yet the result must stay between now and 04:00. The loop repeats
            // because the delay is random.
            var next = SoftwareUpdater.GetNextUpdateTime(new HashSet<DayOfWeek>(), 3, 3000, after);
            Assert.InRange(next, after, new DateTime(2026, 12, 14, 4, 0, 0));
        }
        // Past the hour the next day is taken.
        Assert.Equal(new DateTime(2026, 12, 15, 3, 0, 0),
            SoftwareUpdater.GetNextUpdateTime(new HashSet<DayOfWeek>(), 3, 0, after.AddHours(1)));
    }

    [Fact]
    public void The_current_hour_is_taken_only_when_allowed()
    {
        Config.SoftwareUpdateDaysOfWeek = new HashSet<DayOfWeek>();
        Config.SoftwareUpdateHourOfDay = DateTime.Now.Hour;
        Config.SoftwareUpdateRandomStartSeconds = 0;
        // All four dependencies are null, so GetNextUpdateTime must get its answer from Config
        // alone.
        var updater = new SoftwareUpdater(null!, null!, null!, null!);

        // With the current hour allowed and no random delay, the update falls today. Without it,
        // the update falls at exactly that hour tomorrow.
        Assert.Equal(DateTime.Today, updater.GetNextUpdateTime(allowCurrentHour: true).Date);
        Assert.Equal(DateTime.Today.AddDays(1).AddHours(DateTime.Now.Hour), updater.GetNextUpdateTime(allowCurrentHour: false));
    }
}

public class ThrottleTests
{
    [Fact]
    public async Task Repeated_commands_of_one_name_run_once_with_the_latest_value_after_the_interval()
    {
        var executed = new List<string>();
        // The throttle interval is 200 ms, kept for each command name.
        using var manager = new ThrottleCommandManager(200);
        var started = DateTime.UtcNow;
        // Three SetPan commands within the interval collapse into one run of the last, "pan 30".
        // SetTilt has its own name, so it runs as well.
        foreach (var value in new[] { 10, 20, 30 })
            manager.ExecuteCommand(() => { lock (executed) executed.Add($"pan {value}"); }, "SetPan");
        manager.ExecuteCommand(() => { lock (executed) executed.Add("tilt 5"); }, "SetTilt");

        await Wait.Until(() => { lock (executed) return executed.Count == 2; }, "the throttled commands", 5);
        // 180 rather than 200 ms allows for timer and clock granularity.
        Assert.True(DateTime.UtcNow - started >= TimeSpan.FromMilliseconds(180));
        // A further 300 ms shows that neither command runs a second time.
        await Task.Delay(300);
        Assert.Equal(["pan 30", "tilt 5"], executed);
    }
}

public class ConfigTests
{
    [Fact]
    public void Settings_are_written_to_and_read_from_the_settings_file()
    {
        var file = Path.Combine(Path.GetTempPath(), $"ralrotia-settings-{Guid.NewGuid():N}.json");
        File.WriteAllText(file, "{ }");
        try
        {
            // Each setting is written through to this file as it is set.
            Config.SetProvider(JsonFileSettingProvider.GetInstanceForFile(file));
            Config.SoftwareUpdateDaysOfWeek = new HashSet<DayOfWeek> { DayOfWeek.Friday, DayOfWeek.Monday };
            Config.FeatureToggles = CameraFeatureToggle.GeniusFramingOn | CameraFeatureToggle.DirectorOff;
            Config.CommandThrottling = 250;

            var text = File.ReadAllText(file);
            // Values are stored as JSON strings. The Replace lets the match work whether or not
            // the writer puts a space after the colon.
            Assert.Contains("\"CommandThrottling\": \"250\"", text.Replace("\":\"", "\": \""));
            Assert.Equal(new HashSet<DayOfWeek> { DayOfWeek.Monday, DayOfWeek.Friday }, Config.SoftwareUpdateDaysOfWeek);
            // OrderedListOfFlags splits the combined flags into a list, GeniusFramingOn before
            // DirectorOff.
            Assert.Equal([CameraFeatureToggle.GeniusFramingOn, CameraFeatureToggle.DirectorOff], Config.OrderedListOfFlags(Config.FeatureToggles));
            Assert.Equal(250, Config.CommandThrottling);
        }
        finally
        {
            Config.SetProvider(InMemorySettingProvider.Create());
            File.Delete(file);
        }
    }

    [Fact]
    public void Stored_text_is_parsed_leniently()
    {
        Config.SetProvider(InMemorySettingProvider.Create());
        // Day names match regardless of case after trimming, and both commas and bars separate
        // them. The unknown "Funday" and the empty trailing entry are dropped, leaving Monday and
        // Friday.
        Config.SettingsInstance.SetString("SoftwareUpdateDaysOfWeek", " monday, Funday|FRIDAY,");
        Config.SettingsInstance.SetString("SoftwareUpdateChannel", "beta");

        Assert.Equal(new HashSet<DayOfWeek> { DayOfWeek.Monday, DayOfWeek.Friday }, Config.SoftwareUpdateDaysOfWeek);
        Assert.Equal(Obrotec.Sdk.Models.FirmwareChannel.Beta, Config.FirmwareUpdateChannel);
        // CommandThrottling was never stored, so its default of 100 is read.
        Assert.Equal(100, Config.CommandThrottling);
    }
}
