/*
 * Turns a WS-Discovery probe response XML string into the record model. Parse loads the document
 * and finds the SOAP 1.2 Envelope. It hands the Header to ParseHeader and the Body to ParseBody,
 * and ParseBody runs ParseProbeMatch on each ProbeMatch. A missing element yields null for that
 * part, so callers must check each level for null.
 */
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Obrotec.Device.Discovery.IP;

internal static class WsDiscoveryResponseParser
{
    public static Models.XmlProbeReponse Parse(string xml)
    {
        XDocument doc;
        try
        {
            doc = XDocument.Parse(xml);
        }
        catch (XmlException)
        {
            // Malformed XML gives a null result instead of an exception; only XmlException is
            // caught.
            return null;
        }

        const string soapEnvelopeNamespace = "http://www.w3.org/2003/05/soap-envelope";

        // On a document, Element checks only the root, so the Envelope must be the root element
        // and in the SOAP 1.2 namespace; a SOAP 1.1 envelope gives null.
        var envelope = doc.Element(XName.Get("Envelope", soapEnvelopeNamespace));

        if (envelope is not null)
        {
            var header = ParseHeader(envelope.Element(XName.Get("Header", soapEnvelopeNamespace)));
            var body = ParseBody(envelope.Element(XName.Get("Body", soapEnvelopeNamespace)));
            return new Models.XmlProbeReponse(header, body);
        }

        return null;
    }

    private static Models.XmlProbeReponseHeader ParseHeader(XElement header)
    {
        if (header is not null)
        {
            const string soapAddressingNamespace = "http://schemas.xmlsoap.org/ws/2004/08/addressing";
            const string wsDiscoveryNamespace = "http://schemas.xmlsoap.org/ws/2005/04/discovery";

            // Each header field is null when its element is absent; AppSequence uses the discovery
            // namespace, the other fields use WS-Addressing.
            return new Models.XmlProbeReponseHeader(
                MessageID: header.Element(XName.Get("MessageID", soapAddressingNamespace))?.Value,
                RelatesTo: header.Element(XName.Get("RelatesTo", soapAddressingNamespace))?.Value,
                To: header.Element(XName.Get("To", soapAddressingNamespace))?.Value,
                AppSequence: header.Element(XName.Get("AppSequence", wsDiscoveryNamespace))?.Value
            );
        }

        return null;
    }

    private static Models.XmlProbeReponseBody ParseBody(XElement body)
    {
        if (body is null) return null;

        const string wsDiscoveryNamespace = "http://schemas.xmlsoap.org/ws/2005/04/discovery";

        // The null-conditional leaves the list null when the ProbeMatches wrapper is missing,
        // while an empty wrapper gives an empty list.
        var probeMatches = body.Element(XName.Get("ProbeMatches", wsDiscoveryNamespace))?
            .Elements(XName.Get("ProbeMatch", wsDiscoveryNamespace))
            .Select(ParseProbeMatch).ToList();
        return new Models.XmlProbeReponseBody(
            ProbeMatches: probeMatches
        );
    }

    private static Models.XmlProbeMatch ParseProbeMatch(XElement element)
    {
        const string soapAddressingNamespace = "http://schemas.xmlsoap.org/ws/2004/08/addressing";
        const string wsDiscoveryNamespace = "http://schemas.xmlsoap.org/ws/2005/04/discovery";

        // A missing EndpointReference gives a null reference, but one without an Address gives a
        // record whose Address is null.
        var epr = element.Element(XName.Get("EndpointReference", soapAddressingNamespace));
        return new Models.XmlProbeMatch(
            EndpointReference: epr is null
                ? null
                : new Models.XmlProbeEndpointReference(
                    Address: epr.Element(XName.Get("Address", soapAddressingNamespace))?.Value
                ),
            Types: element.Element(XName.Get("Types", wsDiscoveryNamespace))?.Value,
            Scopes: element.Element(XName.Get("Scopes", wsDiscoveryNamespace))?.Value,
            XAddrs: element.Element(XName.Get("XAddrs", wsDiscoveryNamespace))?.Value,
            MetadataVersion: element.Element(XName.Get("MetadataVersion", wsDiscoveryNamespace))?.Value
        );
    }
}
