/*
 * Data shapes for the gateway exchange: the certificate format, the record deserialized from each
 * JSON array element under lowercase keys, and the result object returned to callers. A result
 * never exposes a null message or a null certificate list, so error results carry an empty list.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Obrotec.CertificateAuthority.Client
{
#pragma warning disable CS1591
    public enum CertificateFormat
    {
        Pfx,
        Pem,
    }

    [System.Serializable]
    public class OptionCertificate : IOptionCertificate
    {
        [JsonPropertyName("format")]
        public CertificateFormat Format { get; set; }
        [JsonPropertyName("option")]
        public string Option { get; set; }
        [JsonPropertyName("data")]
        public string Data { get; set; }
    }

    public class OptionCertificatesResult : IOptionCertificatesResult
    {
        public ResultStatus Status { get; }
        public string StatusMessage { get; }
        public IList<IOptionCertificate> Certificates { get; }

        /// <summary>
        /// The constructor is internal, so results come only from within this assembly. A
        /// status-only error result ends up with an empty message and an empty list.
        /// </summary>
        internal OptionCertificatesResult(ResultStatus status, string statusMessage = "", IList<IOptionCertificate> certificates = null)
        {
            Status = status;
            StatusMessage = statusMessage ?? string.Empty;
            Certificates = certificates ?? new List<IOptionCertificate>();
        }
    }
#pragma warning restore CS1591
} // namespace Obrotec.CertificateAuthority.Client
