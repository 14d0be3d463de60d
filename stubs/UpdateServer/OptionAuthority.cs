// Stand-in update server: the option-certificate authority that 019 CaClient calls
// (GET /certificates/options?serialNumber=S -> [{"format":"Pem","option":O,"data":PEM}]).
//
// The rule the stand-in camera checks (stubs/ObrotecCamera/OptionCertificateRule.cs holds the camera's side):
//  - At start-up the server makes an ECDSA P-256 key pair and a self-signed CA certificate "CN=UpdateServer option CA"
//    with it, and writes that CA certificate (PEM, no key) to the file given with --ca-cert.
//  - For each serial it knows (--options SERIAL=OPTION,...) and each of its options it issues one certificate, signed
//    with the CA key: subject "CN=<option>, SERIALNUMBER=<serial>" (the camera lists the option under the common
//    name; 2.5.4.5 is the serialNumber attribute), not a CA, valid from a day before start-up for five years. The same
//    certificate is handed out on every request. A serial it does not know gets no certificate (an empty list).
//  - The camera accepts a certificate only if it chains to that CA certificate and its serialNumber is the camera's.
// The data is PEM text because the SDK sends the certificate text to the camera as UTF-8 (016 FeatureOptionExtension).
using System.Collections.Concurrent;
using System.Formats.Asn1;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace UpdateServer;

public sealed class OptionAuthority : IDisposable
{
    private const string SerialNumberOid = "2.5.4.5";

    private readonly IReadOnlyDictionary<string, IReadOnlyList<string>> _optionsBySerial;
    private readonly ECDsa _caKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
    private readonly X509Certificate2 _ca;
    private readonly ConcurrentDictionary<(string Serial, string Option), string> _issued = new();

    public OptionAuthority(IReadOnlyDictionary<string, IReadOnlyList<string>> optionsBySerial)
    {
        _optionsBySerial = optionsBySerial;
        var request = new CertificateRequest("CN=UpdateServer option CA", _caKey, HashAlgorithmName.SHA256);
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign, true));
        request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
        var now = DateTimeOffset.UtcNow;
        _ca = request.CreateSelfSigned(now.AddDays(-1), now.AddYears(10));
        CaCertificatePem = _ca.ExportCertificatePem();
    }

    /// <summary>The CA certificate the camera checks option certificates against.</summary>
    public string CaCertificatePem { get; }

    /// <summary>The options of a known serial with their certificates (PEM); none for an unknown serial.</summary>
    public IEnumerable<(string Option, string Pem)> CertificatesFor(string serialNumber) =>
        _optionsBySerial.TryGetValue(serialNumber, out var options)
            ? options.Select(option => (option, _issued.GetOrAdd((serialNumber, option), Issue)))
            : [];

    private string Issue((string Serial, string Option) key)
    {
        var subject = new X500DistinguishedNameBuilder();
        subject.AddCommonName(key.Option);
        subject.Add(SerialNumberOid, key.Serial, UniversalTagNumber.PrintableString);
        using var holderKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest(subject.Build(), holderKey, HashAlgorithmName.SHA256);
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true));
        request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(_ca, true, false));
        var serial = RandomNumberGenerator.GetBytes(16);
        serial[0] &= 0x7F; // a positive certificate serial number
        using var certificate = request.Create(_ca, _ca.NotBefore, _ca.NotBefore.AddYears(5), serial);
        return certificate.ExportCertificatePem();
    }

    public void Dispose()
    {
        _ca.Dispose();
        _caKey.Dispose();
    }
}
