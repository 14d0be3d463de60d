using System.Text.Json.Serialization;

#pragma warning disable CS1591
namespace Obrotec.CertificateAuthority.Client
{
    [JsonSerializable(typeof(OptionCertificate[]))]
    internal sealed partial class CaGatewayJsonContext : JsonSerializerContext
    {
    }
}
#pragma warning restore CS1591
