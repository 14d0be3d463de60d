/*
 * Events response adding an "accessories" list that defaults to empty, not null.
 */
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels
{
    public sealed record GetEventsResponse : GenericResponse
    {
        [JsonPropertyName("accessories")]
        public List<AccessoryEvent> Accessories { get; set; } = [];

    }
}
