/*
 * Holds the probe matches; null when the body lacks a ProbeMatches element.
 */
using System.Collections.Generic;

namespace Obrotec.Device.Discovery.IP.Models
{
    internal record XmlProbeReponseBody(List<XmlProbeMatch> ProbeMatches) {}
}
