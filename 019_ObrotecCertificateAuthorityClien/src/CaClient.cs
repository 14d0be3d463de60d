/*
 * Fetches option certificates for a serial number from a primary CA host and then any alternates,
 * stopping at the first host that does not fail with a network error. A static constructor builds
 * one shared set of JSON options. Every Refit client created per request reuses those options. The
 * public method walks the host list, and the private static overload makes a single call and turns
 * any exception into a status result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using System.Threading;
using System.Threading.Tasks;
using Obrotec.Logging;
using Microsoft.Extensions.Logging;
using Refit;

#pragma warning disable CS1591
namespace Obrotec.CertificateAuthority.Client
{
    public class CaClient : ICaClient
    {
        /// <summary>
        /// Runs once per type. Property names are matched case-sensitively, so JSON keys must match
        /// the JsonPropertyName values exactly, such as "format".
        /// </summary>
        static CaClient()
        {
            // Create and cache JsonSerializerOptions
            var options = new System.Text.Json.JsonSerializerOptions
            {
                AllowTrailingCommas = true,
                PropertyNameCaseInsensitive = false
            };
            // Lets CertificateFormat be read from its name, such as "Pem".
            options.Converters.Add(new JsonStringEnumConverter<CertificateFormat>());
            // Type metadata comes from the source-generated context, which declares
            // OptionCertificate[].
            options.TypeInfoResolver = CaGatewayJsonContext.Default;

            JSON_OPTIONS = options;
        }

        private static readonly JsonSerializerOptions JSON_OPTIONS;

        private readonly ILogger<CaClient> _logger;

        private readonly List<string> _caHostUrls;

        public CaClient(Microsoft.Extensions.Logging.ILoggerFactory loggerFactory, string primaryCaUrl, IList<string> alternateCaHostUrls)
        {
            if (loggerFactory is not null)
            {
                LogFactory.Initialize(loggerFactory);
            }
            _logger = LogFactory.CreateLogger<CaClient>();
            // The primary URL goes first so it is tried first, and the alternates follow in their
            // given order. A null alternate list makes AddRange throw.
            _caHostUrls = new List<string>() { primaryCaUrl };
            _caHostUrls.AddRange(alternateCaHostUrls);
        }

        /// <summary>
        /// Returns new settings on each call, all wrapping the same cached options.
        /// </summary>
        internal static RefitSettings GetRefitSettings()
        {
            return new RefitSettings
            {
                ContentSerializer = new SystemTextJsonContentSerializer(JSON_OPTIONS)
            };
        }

        /// <summary>
        /// Blank URLs are skipped. Cancellation is checked only before each host and is not passed
        /// to the request. For hosts [A, "", B], a network failure on A logs a warning, the blank
        /// entry is skipped, and B's result is returned whatever its status. If every host fails
        /// with a network error, the last failure is returned.
        /// </summary>
        public async Task<IOptionCertificatesResult> GetOptionCertificates(string serialNumber, CancellationToken ct = default)
        {
            IOptionCertificatesResult result = null;
            foreach (var caHostUrl in _caHostUrls.Where(u => !string.IsNullOrWhiteSpace(u)))
            {
                if (ct.IsCancellationRequested)
                    break;
                result = await GetOptionCertificates(caHostUrl, serialNumber).ConfigureAwait(false);
                if (result.Status != ResultStatus.HttpRequestError)
                {
                    return result;
                }
                _logger.LogWarning("GetOptionCertificates failed. {Status}. {StatusMessage}", result.Status, result.StatusMessage);
            }
            // Result is still null when there is no non-blank URL or cancellation came before the
            // first attempt, and both cases throw.
            return result ?? throw new ArgumentException("No CA URLs specified.");
        }

        private static async Task<IOptionCertificatesResult> GetOptionCertificates(string caHostUrl, string serialNumber)
        {
            try
            {
                // A new Refit client is built for each call.
                var res = await RestService.For<ICaGateway>(caHostUrl, GetRefitSettings()).GetOptionCertificates(serialNumber).ConfigureAwait(false);
                return new OptionCertificatesResult(ResultStatus.Success, "", res.Cast<IOptionCertificate>().ToList());
            }
            catch (Exception ex)
            {
                // Refit API and request errors, including non-success status codes and refused
                // connections, count as network errors and trigger fallback; anything else, such
                // as a parse failure, does not.
                return new OptionCertificatesResult(ex is ApiExceptionBase or HttpRequestException ? ResultStatus.HttpRequestError : ResultStatus.GenericError, ex.Message);
            }
        }
    }
}
#pragma warning restore CS1591
