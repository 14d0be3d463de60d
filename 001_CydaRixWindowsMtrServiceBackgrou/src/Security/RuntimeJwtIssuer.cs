using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace CydaRix.WindowsMtrService.BackgroundWorker.Security;

/// <summary>
/// Issues the runtime's bearer tokens after a verified handshake. The HMAC-SHA256 signing key is
/// made at start-up and lives only in this process, so tokens end with the process. JWT bearer
/// authentication validates with <see cref="SigningKey"/>, <see cref="Issuer"/> and
/// <see cref="Audience"/>.
/// </summary>
public sealed class RuntimeJwtIssuer
{
    public const string Issuer = "CydaRix.WindowsMtrService.BackgroundWorker";
    public const string Audience = "mtr.runtime";

    private readonly TimeSpan _lifetime;
    private readonly JsonWebTokenHandler _handler = new();

    public RuntimeJwtIssuer(IConfiguration configuration)
    {
        _lifetime = TimeSpan.FromSeconds(configuration.GetValue<int>("Handshake:TokenLifetimeSeconds", 900));
        SigningKey = new SymmetricSecurityKey(RandomNumberGenerator.GetBytes(32));
    }

    public SymmetricSecurityKey SigningKey { get; }

    public (string token, int expiresIn) IssueHandshakeJwt(string[] scopes)
    {
        var now = DateTime.UtcNow;
        var token = _handler.CreateToken(new SecurityTokenDescriptor
        {
            Issuer = Issuer,
            Audience = Audience,
            IssuedAt = now,
            NotBefore = now,
            Expires = now + _lifetime,
            Subject = new ClaimsIdentity(new[] { new Claim(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString("N")) }),
            Claims = new Dictionary<string, object> { ["scope"] = string.Join(' ', scopes) },
            SigningCredentials = new SigningCredentials(SigningKey, SecurityAlgorithms.HmacSha256),
        });
        return (token, (int)_lifetime.TotalSeconds);
    }

    public TokenValidationParameters ValidationParameters => new()
    {
        ValidIssuer = Issuer,
        ValidAudience = Audience,
        IssuerSigningKey = SigningKey,
        ValidAlgorithms = new[] { SecurityAlgorithms.HmacSha256 },
    };
}
