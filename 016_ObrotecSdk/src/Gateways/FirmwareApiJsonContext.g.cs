using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Obrotec.Sdk.Gateways
{
    [JsonSourceGenerationOptions(PropertyNameCaseInsensitive = true, PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
    [JsonSerializable(typeof(FirmwareInfoResponse))]
    [JsonSerializable(typeof(Dictionary<string, List<FirmwareInfoResponse>>))]
    internal partial class FirmwareApiJsonContext : JsonSerializerContext
    {
    }
}
