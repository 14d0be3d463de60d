/*
 * Handles the plugin lifecycle calls. Initialize logs the plugin version, the manifest version (or
 * "N/A" when the context has no manifest) and the comma-joined supported models, and Finalize only
 * logs. Neither changes any state, and both return a serialized success GenericResponse.
 */
using System.Diagnostics.CodeAnalysis;

using Microsoft.Extensions.Logging;

using Obrotec.Evritra.Tsms.HwPluginServer.Api.Extensions;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Control;

internal sealed class ControlApi(ILogger<ControlApi> _logger) : IControlApi
{
    public Task<byte[]> Initialize(ClientContext context, CancellationToken ct)
    {
        _logger?.LogInformation("Invoke: Initialize(HwPluginVersion='{HwPluginVersion}', ManifestVersion='{ManifestVersion}', SupportedModels='{SupportedModels}')", context.HwPluginVersion, context.Manifest?.ManifestVersion ?? "N/A", string.Join(',', context.SupportedModels));

        return Task.FromResult(GenericResponse.FromCode(ReturnCode.Success).ToJsonBytes());
    }

    public Task<byte[]> Finalize(ClientContext context, CancellationToken ct)
    {
        _logger?.LogInformation("Invoke: Finalize()");

        return Task.FromResult(GenericResponse.FromCode(ReturnCode.Success).ToJsonBytes());
    }
}
