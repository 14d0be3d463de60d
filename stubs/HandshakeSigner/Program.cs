// Stand-in for the backend that signs runtime handshakes: command line.
//   HandshakeSigner keys <keyDir>
//       makes (or keeps) the key pair and prints the public key path for Handshake:BackendPublicKeyPath
//   HandshakeSigner sign <keyDir> <backendIdentity> [lifetimeSeconds=120] [runtimeId]
//       prints the JSON body for POST /api/Handshake/verify, issued now, with a fresh nonce
using System.Security.Cryptography;
using System.Text.Json;
using HandshakeSigner;

if (args.Length < 2 || args[0] is not ("keys" or "sign") || (args[0] == "sign" && args.Length < 3))
{
    Console.Error.WriteLine("usage: HandshakeSigner keys <keyDir> | sign <keyDir> <backendIdentity> [lifetimeSeconds] [runtimeId]");
    return 2;
}

using var signer = BackendSigner.LoadOrCreate(args[1]);
if (args[0] == "keys")
{
    Console.WriteLine(signer.PublicKeyPath);
    return 0;
}

var lifetime = TimeSpan.FromSeconds(args.Length > 3 ? int.Parse(args[3]) : 120);
long? runtimeId = args.Length > 4 ? long.Parse(args[4]) : null;
var now = DateTimeOffset.UtcNow;
var body = signer.Sign(args[2], now, now + lifetime, Convert.ToHexString(RandomNumberGenerator.GetBytes(16)), runtimeId);
Console.WriteLine(JsonSerializer.Serialize(body, new JsonSerializerOptions(JsonSerializerDefaults.Web)));
return 0;
