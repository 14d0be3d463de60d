/*
 * Holds the endpoint reference address taken from a WS-Discovery probe match.
 */
namespace Obrotec.Device.Discovery.IP.Models
{
    internal record XmlProbeEndpointReference(string Address)
    {
    }
}
