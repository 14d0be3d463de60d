/*
 * Carries optional metadata entries per accessory and optional errors; either list is dropped when
 * null.
 */
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels;

public class GetMetadataResponse
{
    public List<AccessoryMetadata>? Params { get; set; }
    public List<ErrorInfo>? Errors { get; set; }
}
