/*
 * Describes one device error for JSON. The numeric ErrorCode is also written as a string under
 * "code", and the ignored ReturnCode parses that string back: ErrorCode 5 gives "5", then
 * (ReturnCode)5.
 */
using System.Globalization;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels
{
    public record struct ErrorInfo
    {
        [JsonPropertyName("hardware_id")]
        public required string HardwareId { get; set; }

        [JsonPropertyName("errorcode")]
        public int ErrorCode { get; set; }

        [JsonPropertyName("code")]
        public readonly string Code => ErrorCode.ToString(CultureInfo.InvariantCulture);

        [JsonPropertyName("message")]
        public required string Message { get; set; }

        [JsonIgnore]
        public readonly ReturnCode ReturnCode => (ReturnCode)int.Parse(Code, CultureInfo.InvariantCulture);
    }
}
