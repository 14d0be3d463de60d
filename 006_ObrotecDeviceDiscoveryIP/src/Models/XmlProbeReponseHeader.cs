/*
 * A positional record of probe-response header strings, compared by value.
 */
using Obrotec.Device.Model;
using Obrotec.Device.Model.Events;
using Microsoft.Extensions.Logging;

namespace Obrotec.Device.Discovery.IP.Models
{
    record XmlProbeReponseHeader(string MessageID, string RelatesTo, string To, string AppSequence);
}
