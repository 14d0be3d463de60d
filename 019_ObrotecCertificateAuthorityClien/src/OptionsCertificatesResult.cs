/*
 * Status values and read-only contracts for a lookup result and a single certificate, exposing the
 * data and option text.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
namespace Obrotec.CertificateAuthority.Client
{
    #pragma warning disable CS1591
    public enum ResultStatus
    {
        Success,
        /// <summary>
        /// The only status that makes CaClient move on to the next host.
        /// </summary>
        HttpRequestError,
        GenericError
    };
    public interface IOptionCertificatesResult
    {
        ResultStatus Status { get; }
        string StatusMessage { get; }
        IList<IOptionCertificate> Certificates { get; }
    }
    public interface IOptionCertificate
    {
        string Data { get; }
        
        string Option { get; }
    }
    #pragma warning restore CS1591

}
