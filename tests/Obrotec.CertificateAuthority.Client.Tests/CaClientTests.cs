/*
 * Tests CaClient's fallback from a primary URL to a list of further URLs. Each Authority is an
 * HttpListener on loopback that answers one request with a fixed status and body and reports the
 * path it was asked for. FreePort finds an unused port by binding and then releasing a
 * TcpListener, and a URL on such a port that nothing listens on acts as a refused server.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Obrotec.CertificateAuthority.Client;

namespace Obrotec.CertificateAuthority.Client.Tests;

public class CaClientTests
{
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>A certificate authority on loopback answering one request with the given status and body.</summary>
    private static (string Url, Task<string> Query) Authority(HttpStatusCode status, string body)
    {
        var url = $"http://127.0.0.1:{FreePort()}/";
        var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        var query = Task.Run(async () =>
        {
            // Only one request is served; the listener stops after answering, so Query completes
            // with that request's path and query string.
            var context = await listener.GetContextAsync();
            var path = context.Request.Url!.PathAndQuery;
            context.Response.StatusCode = (int)status;
            context.Response.ContentType = "application/json";
            var bytes = Encoding.UTF8.GetBytes(body);
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
            listener.Stop();
            return path;
        });
        return (url, query);
    }

    [Fact]
    public async Task RefusedFirstServerFallsOverToTheSecond()
    {
        var refused = $"http://127.0.0.1:{FreePort()}/";
        var (url, query) = Authority(HttpStatusCode.OK, """[{"format":"Pem","option":"dual-stream","data":"QUJD"}]""");
        ICaClient client = new CaClient(null, refused, new List<string> { url });

        // The refused first URL must fall over to the listed one; WaitAsync fails the test after
        // 30 seconds rather than hanging.
        var result = await client.GetOptionCertificates("SN123").WaitAsync(TimeSpan.FromSeconds(30));

        Assert.Equal(ResultStatus.Success, result.Status);
        var certificate = Assert.Single(result.Certificates);
        Assert.Equal("dual-stream", certificate.Option);
        // The path shows the serial is sent as the serialNumber query parameter under
        // /certificates/options.
        Assert.Equal("/certificates/options?serialNumber=SN123", await query);
    }

    [Fact]
    public async Task ErrorStatusFallsOverAndAllFailingReturnsTheLastError()
    {
        var (failing, _) = Authority(HttpStatusCode.InternalServerError, "{}");
        var (answering, _) = Authority(HttpStatusCode.OK, "[]");
        // A 500 from the primary counts as a failure, and the listed server's empty array still
        // gives Success.
        Assert.Equal(ResultStatus.Success, (await new CaClient(null, failing, new List<string> { answering }).GetOptionCertificates("SN1")).Status);

        var refused = $"http://127.0.0.1:{FreePort()}/";
        // With a blank entry and the refused URL, every attempt fails, so the result is
        // HttpRequestError with no certificates.
        var result = await new CaClient(null, refused, new List<string> { " ", refused }).GetOptionCertificates("SN1");
        Assert.Equal(ResultStatus.HttpRequestError, result.Status);
        Assert.Empty(result.Certificates);
    }
}
