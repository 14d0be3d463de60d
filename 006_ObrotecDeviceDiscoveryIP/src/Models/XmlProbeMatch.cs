/*
 * Holds the raw text fields of one WS-Discovery probe match element.
 */
namespace Obrotec.Device.Discovery.IP.Models
{
    internal record XmlProbeMatch(
        XmlProbeEndpointReference EndpointReference,
        string Types,
        string Scopes,
        string XAddrs,
        string MetadataVersion
    )
    {
    }
}
