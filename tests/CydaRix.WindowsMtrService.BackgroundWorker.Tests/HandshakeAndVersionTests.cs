/*
 * Tests the handshake route that WorkerHost.PostHandshakeAsync posts to, and the Version routes. A
 * handshake signed by host.Signer must yield a bearer token that opens the protected version
 * route, while a missing token or one signed with another key is refused. Other tests check the
 * persisted runtime id and the auth key encrypted for the backend's RSA key. The refusal tests
 * cover a replayed nonce, a foreign origin checked before anything else, an expired payload and a
 * payload changed after signing. Each test creates its own client, so Authorization headers set in
 * one test do not reach another.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using CydaRix.WindowsMtrService.BackgroundWorker.Security;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace CydaRix.WindowsMtrService.BackgroundWorker.Tests;

[Collection(WorkerCollection.Name)]
public class HandshakeAndVersionTests(WorkerHost host)
{
    [Fact]
    public async Task Handshake_from_the_backend_gives_a_token_that_opens_the_full_version_route()
    {
        using var client = host.CreateClient();
        var (status, body) = await WorkerHost.PostHandshakeAsync(client, host.SignNow());
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("Bearer", body.GetProperty("tokenType").GetString());
        Assert.Equal("mtr.runtime.actions", body.GetProperty("scopes")[0].GetString());

        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", body.GetProperty("token").GetString());
        var version = await client.GetFromJsonAsync<JsonElement>("/api/Version");
        // The expected version is the informational version with any build metadata after '+'
        // removed; for example, "1.4.0+abc123" gives "1.4.0".
        var expected = typeof(Program).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()!.InformationalVersion.Split('+')[0];
        Assert.Equal(expected, version.GetProperty("version").GetString());
        Assert.Equal(typeof(Program).Assembly.GetName().Version!.ToString(), version.GetProperty("assemblyVersion").GetString());
        // The start time must not lie in the future.
        Assert.True(version.GetProperty("processStartedAtUtc").GetDateTimeOffset() <= DateTimeOffset.UtcNow);
    }

    [Fact]
    public async Task Protected_route_without_token_or_with_a_foreign_token_is_refused()
    {
        using var client = host.CreateClient();
        // A request with no Authorization header at all is refused with 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/Version")).StatusCode);

        // Right issuer and audience, signed with another key than the runtime's own.
        var foreign = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Issuer = RuntimeJwtIssuer.Issuer,
            Audience = RuntimeJwtIssuer.Audience,
            Expires = DateTime.UtcNow.AddMinutes(5),
            SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(RandomNumberGenerator.GetBytes(32)), SecurityAlgorithms.HmacSha256),
        });
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", foreign);
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/Version")).StatusCode);
    }

    [Fact]
    public async Task Public_version_route_answers_anonymously_with_the_version_only()
    {
        using var client = host.CreateClient();
        var body = await client.GetFromJsonAsync<JsonElement>("/api/Version/public");
        Assert.Equal(typeof(Program).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()!.InformationalVersion.Split('+')[0],
            body.GetProperty("version").GetString());
        // The anonymous route must return exactly one property, so neither the assembly version
        // nor the start time leaks.
        Assert.Single(body.EnumerateObject());
    }

    [Fact]
    public async Task Handshake_with_a_runtime_id_carries_the_persisted_auth_key_for_the_backend_only()
    {
        using var client = host.CreateClient();
        // NextInt64 with a lower bound of 1 keeps the runtime id positive and non-zero.
        var runtimeId = Random.Shared.NextInt64(1, long.MaxValue);
        var now = DateTimeOffset.UtcNow;
        var (status, first) = await WorkerHost.PostHandshakeAsync(client,
            host.Signer.Sign(WorkerHost.BackendIdentity, now, now.AddMinutes(2), Guid.NewGuid().ToString("N"), runtimeId));
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal(runtimeId, first.GetProperty("runtimeId").GetInt64());

        using var backend = RSA.Create();
        // The backend's private key file sits in the same folder as the signer's public key;
        // authKeyBlob must decrypt with RSA OAEP SHA-256 to a 32-byte key.
        backend.ImportFromPem(File.ReadAllText(Path.Combine(Path.GetDirectoryName(host.Signer.PublicKeyPath)!, HandshakeSigner.BackendSigner.PrivateKeyFileName)));
        var key = backend.Decrypt(Convert.FromBase64String(first.GetProperty("authKeyBlob").GetString()!), RSAEncryptionPadding.OaepSHA256);
        Assert.Equal(32, key.Length);

        // Without a runtime id the persisted one is used, with the same key.
        var (_, second) = await WorkerHost.PostHandshakeAsync(client, host.SignNow());
        Assert.Equal(runtimeId, second.GetProperty("runtimeId").GetInt64());
        Assert.Equal(key, backend.Decrypt(Convert.FromBase64String(second.GetProperty("authKeyBlob").GetString()!), RSAEncryptionPadding.OaepSHA256));
    }

    [Fact]
    public async Task Replayed_nonce_is_refused()
    {
        using var client = host.CreateClient();
        var handshake = host.SignNow();
        Assert.Equal(HttpStatusCode.OK, (await WorkerHost.PostHandshakeAsync(client, handshake)).status);

        // Posting the identical signed handshake a second time must give 401 "Nonce replay" with a
        // null token.
        var (status, body) = await WorkerHost.PostHandshakeAsync(client, handshake);
        Assert.Equal(HttpStatusCode.Unauthorized, status);
        Assert.Equal("Nonce replay", body.GetProperty("error").GetString());
        Assert.Equal(JsonValueKind.Null, body.GetProperty("token").ValueKind);
    }

    [Fact]
    public async Task Wrong_origin_is_refused_before_the_nonce_is_used()
    {
        using var client = host.CreateClient();
        var handshake = host.SignNow();
        var (status, body) = await WorkerHost.PostHandshakeAsync(client, handshake, origin: "https://elsewhere.test");
        Assert.Equal(HttpStatusCode.BadRequest, status);
        Assert.Equal("Cross-site origin is not allowed for this endpoint", body.GetProperty("error").GetString());

        // Refused even with an invalid body: the origin is checked first.
        using var invalid = new HttpRequestMessage(HttpMethod.Post, "/api/Handshake/verify") { Content = JsonContent.Create(new { }) };
        invalid.Headers.Add("Origin", "https://elsewhere.test");
        var invalidBody = await (await client.SendAsync(invalid)).Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal("Cross-site origin is not allowed for this endpoint", invalidBody.GetProperty("error").GetString());

        // The same handshake then succeeds from the allowed origin, so the refused request did not
        // use up its nonce.
        Assert.Equal(HttpStatusCode.OK, (await WorkerHost.PostHandshakeAsync(client, handshake, origin: WorkerHost.AllowedOrigin)).status);
    }

    [Fact]
    public async Task Expired_handshake_is_refused()
    {
        using var client = host.CreateClient();
        var now = DateTimeOffset.UtcNow;
        // The validity window ended two minutes ago.
        var expired = host.Signer.Sign(WorkerHost.BackendIdentity, now.AddMinutes(-10), now.AddMinutes(-2), Guid.NewGuid().ToString("N"));

        var (status, body) = await WorkerHost.PostHandshakeAsync(client, expired);
        Assert.Equal(HttpStatusCode.Unauthorized, status);
        Assert.Equal("Handshake payload has expired", body.GetProperty("error").GetString());
    }

    [Fact]
    public async Task Payload_changed_after_signing_is_refused()
    {
        using var client = host.CreateClient();
        // Replacing the nonce after signing must break the signature check, which shows the nonce
        // is covered by the signature.
        var tampered = host.SignNow() with { Nonce = Guid.NewGuid().ToString("N") };

        var (status, body) = await WorkerHost.PostHandshakeAsync(client, tampered);
        Assert.Equal(HttpStatusCode.Unauthorized, status);
        Assert.Equal("Signature verification failed", body.GetProperty("error").GetString());
    }
}
