/*
 * Refit interface for the gateway, mapping the method to a GET on /certificates/options relative
 * to the host URL, with serialNumber sent as a query parameter.
 */
using System.Threading.Tasks;
using Refit;

#pragma warning disable CS1591
namespace Obrotec.CertificateAuthority.Client
{
    public interface ICaGateway
    {
        [Get("/certificates/options")]
        Task<OptionCertificate[]> GetOptionCertificates(string serialNumber);
    }
}
#pragma warning restore CS1591
