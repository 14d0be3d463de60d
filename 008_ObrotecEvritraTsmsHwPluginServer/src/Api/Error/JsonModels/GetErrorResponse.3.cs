/*
 * Error-query response adding an "errors" list that defaults to empty, not null.
 */
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels
{
    public sealed record GetErrorResponse : GenericResponse
    {
        [JsonPropertyName("errors")]
        public List<ErrorInfo> Errors { get; set; } = [];
    }
}
