// Stand-in camera: the rule by which it accepts an option certificate, agreed with stubs/UpdateServer, which stands in
// for the certificate authority (its OptionAuthority.cs issues them). A certificate is accepted only if
//  - it chains to the update server's option CA certificate (the PEM file the server writes with --ca-cert, whose path
//    the camera is given in OBROTEC_OPTION_CA or by its caller), i.e. the server signed it with its own key, and
//  - its subject's serialNumber attribute (2.5.4.5) is this camera's serial.
// Its subject's common name is the option's name. Without a CA certificate to check against, none is accepted.
using System.Security.Cryptography.X509Certificates;

namespace ObrotecCamera;

public static class OptionCertificateRule
{
    /// <summary>Environment variable with the path of the option CA certificate (PEM).</summary>
    public const string CaVariable = "OBROTEC_OPTION_CA";

    /// <summary>Why the certificate is refused, or null if it is the one issued for this serial.</summary>
    public static string? Refusal(X509Certificate2 certificate, string serial, string? caPath = null)
    {
        caPath ??= Environment.GetEnvironmentVariable(CaVariable);
        if (string.IsNullOrEmpty(caPath) || !File.Exists(caPath)) return "No option CA certificate to check against.";
        using var ca = X509Certificate2.CreateFromPem(File.ReadAllText(caPath));
        using var chain = new X509Chain();
        chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
        chain.ChainPolicy.CustomTrustStore.Add(ca);
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        chain.ChainPolicy.DisableCertificateDownloads = true;
        if (!chain.Build(certificate))
            return "Option certificate not issued by the option CA: " + string.Join("; ", chain.ChainStatus.Select(s => s.StatusInformation.Trim()));
        var issuedFor = certificate.SubjectName.EnumerateRelativeDistinguishedNames()
            .FirstOrDefault(n => n.GetSingleElementType().Value == "2.5.4.5")?.GetSingleElementValue();
        return issuedFor == serial ? null : $"Option certificate is for serial '{issuedFor}', not '{serial}'.";
    }
}
