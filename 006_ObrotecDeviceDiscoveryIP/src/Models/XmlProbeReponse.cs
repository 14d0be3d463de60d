/*
 * Holds a parsed probe response's header and body; either may be null.
 */
namespace Obrotec.Device.Discovery.IP.Models
{
    internal record XmlProbeReponse(XmlProbeReponseHeader Header, XmlProbeReponseBody Body) {}
}
