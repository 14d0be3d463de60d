/*
 * Declares an asynchronous contract that looks up option certificates by serial number.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Obrotec.CertificateAuthority.Client
{
    public interface ICaClient
    {
        /// <summary>
        /// Omitting the token passes default, which never signals cancellation.
        /// </summary>
        Task<IOptionCertificatesResult> GetOptionCertificates(string serialNumber, CancellationToken ct = default);
    }
}
