/*
 * Checks that settings read from a JSON file turn its string values into typed results, that a
 * default asked for under a missing key is written back to the file, and that a file which is not
 * JSON is refused when the provider is created.
 */
using System.Text.Json;
using Obrotec.Resources;

namespace Obrotec.Resources.Tests;

public class SettingsTests
{
    [Fact]
    public void ReadsTheJsonFileAndWritesBackMissingDefaults()
    {
        var path = Path.Combine(Path.GetTempPath(), $"settings-{Guid.NewGuid():N}.json");
        File.WriteAllText(path, """{"GrpcPort":"50052","Enabled":"true"}""");
        try
        {
            var settings = Settings.Create(JsonFileSettingProvider.GetInstanceForFile(path));

            Assert.Equal(50052, settings.GetInt("GrpcPort", 50051));
            Assert.True(settings.GetBool("Enabled"));
            // Timeout is absent from the file, so the default 1500 comes back as 1500 ms and is
            // added to the file.
            Assert.Equal(TimeSpan.FromMilliseconds(1500), settings.GetTimeSpan("Timeout", 1500));

            var written = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))!;
            Assert.Equal("50052", written["GrpcPort"]);
            Assert.True(written.ContainsKey("Timeout"));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void CorruptFileIsRefused()
    {
        var path = Path.Combine(Path.GetTempPath(), $"settings-{Guid.NewGuid():N}.json");
        File.WriteAllText(path, "not json");
        try
        {
            // Unparsable content is refused when the provider is created, with
            // InvalidDataException.
            Assert.Throws<InvalidDataException>(() => JsonFileSettingProvider.GetInstanceForFile(path));
        }
        finally
        {
            File.Delete(path);
        }
    }
}
