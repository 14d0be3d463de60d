/*
 * Parses a plugin manifest that may arrive either as plain JSON or wrapped in a JWT. Text without
 * a quoted manifest_version key is treated as a token. Its payload is base64url-decoded into JSON
 * and then deserialized.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Manifest;

public static class ManifestReader
{
    public static HwPluginManifest Deserialize(string manifestData, ILogger? logger)
    {
        if (!manifestData.Contains("\"manifest_version\""))
        {
            logger?.LogDebug("Decoding JWT encoded manifest.");
            var handler = new JsonWebTokenHandler();
            // Input that is neither manifest JSON nor a well-formed token makes ReadJsonWebToken
            // throw.
            var token = handler.ReadJsonWebToken(manifestData);
            var decodedBytes = Base64UrlEncoder.DecodeBytes(token.EncodedPayload);
            manifestData = Encoding.UTF8.GetString(decodedBytes);
        }

        logger?.LogDebug("Deserializing manifest JSON.");
        // A literal JSON null deserializes to null and is turned into a JsonException.
        return JsonSerializer.Deserialize<HwPluginManifest>(manifestData, TsmsJsonContext.Default.HwPluginManifest) ??
               throw new JsonException("Deserialized manifest JSON is null.");
    }
}
