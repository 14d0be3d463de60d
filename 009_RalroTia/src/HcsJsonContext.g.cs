namespace RalroTia
{
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(GenerationMode = global::System.Text.Json.Serialization.JsonSourceGenerationMode.Default)]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.IEnumerable<global::RalroTia.Telemetry.TelemetryDeviceInfo>))]
    internal sealed partial class HcsJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
