/*
 * Power-on response that adds a list of per-hardware return codes, empty by default, to the
 * generic response.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels;

public sealed record PowerOnResponse : GenericResponse
{
        [JsonPropertyName("return_codes")]
        public List<HardwareReturnCode> ReturnCodes { get; set; } = [];
}
