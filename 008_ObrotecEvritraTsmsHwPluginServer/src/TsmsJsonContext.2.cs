/*
 * Builds a compile-time System.Text.Json serializer context for the plugin server's API models,
 * plugin manifest types, their list forms and a few primitives and dictionaries. Because the class
 * is partial and derives from JsonSerializerContext, the source generator fills it with type
 * metadata and serialization logic for every type named in the attributes. A caller can pass this
 * context, or one of its generated typed properties, to JsonSerializer so that reading and writing
 * JSON works without runtime reflection. That matters when the build is trimmed or compiled ahead
 * of time. A type that is never listed and is not reachable through a listed type's properties has
 * no generated metadata. Asking this context to serialize such a type fails at run time rather
 * than at compile time. So any new request or response model needs its own JsonSerializable entry
 * here, grouped like the existing ones.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Obrotec.Evritra.Tsms.HwPluginServer.Api;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Accessories.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Reset.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Status.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Manifest;

namespace Obrotec.Evritra.Tsms.HwPluginServer
{
    // These options apply to every type in the context. WhenWritingNull leaves null-valued
    // properties out of the written JSON, so a client sees a missing key rather than null; reading
    // JSON is not affected. With UseStringEnumConverter false, enum values are written as their
    // numbers unless a type or member brings its own converter. Output is compact, with no
    // indentation or line breaks.
    [JsonSourceGenerationOptions(DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, UseStringEnumConverter = false, WriteIndented = false)]

    // Events
    [JsonSerializable(typeof(AccessoryEvent))]
    [JsonSerializable(typeof(EventNames))]
    [JsonSerializable(typeof(GetEventsResponse))]
    [JsonSerializable(typeof(ListenToEventResponse))]
    [JsonSerializable(typeof(StopListenToEventResponse))]

    // Functions
    [JsonSerializable(typeof(AccessoryFunction))]
    [JsonSerializable(typeof(AccessoryFunctionResponse))]
    [JsonSerializable(typeof(ConnectedDevice))]
    [JsonSerializable(typeof(ExecuteFunctionParam))]
    [JsonSerializable(typeof(ExecuteFunctionResponse))]
    [JsonSerializable(typeof(GetFunctionsResponse))]
    [JsonSerializable(typeof(SetFunctionResponse))]

    // Accessories
    [JsonSerializable(typeof(AccessoryInfo))]
    [JsonSerializable(typeof(GenericResponse))]
    [JsonSerializable(typeof(GetAccessoriesResponse))]

    // Status
    [JsonSerializable(typeof(AccessoryStatus))]
    [JsonSerializable(typeof(GetStatusResponse))]

    // Error
    [JsonSerializable(typeof(ErrorInfo))]
    [JsonSerializable(typeof(GetErrorResponse))]

    // Metadata
    [JsonSerializable(typeof(AccessoryMetadata))]
    [JsonSerializable(typeof(AccessorySetting))]
    [JsonSerializable(typeof(AccessorySettingParam))]
    [JsonSerializable(typeof(AccessorySettingParamLimits))]
    [JsonSerializable(typeof(GetMetadataResponse))]

    // Bulk
    [JsonSerializable(typeof(BulkUpdateResponse))]
    [JsonSerializable(typeof(BulkUpdateSetting))]
    [JsonSerializable(typeof(BulkUpdateSettings))]
    [JsonSerializable(typeof(BulkUpdateSettingParam))]
    [JsonSerializable(typeof(UpdateMode))]

    // Power
    [JsonSerializable(typeof(PowerOffResponse))]
    [JsonSerializable(typeof(PowerOnResponse))]
    [JsonSerializable(typeof(HardwareReturnCode))]

    // Reset
    [JsonSerializable(typeof(ResetResponse))]
    [JsonSerializable(typeof(HardwareId))]

    // Manifest
    [JsonSerializable(typeof(HwPluginManifest))]
    [JsonSerializable(typeof(HwPluginFunction))]
    [JsonSerializable(typeof(HwPluginEvent))]
    [JsonSerializable(typeof(HwPluginFunctionRequirements))]
    [JsonSerializable(typeof(HwPluginParameter))]
    [JsonSerializable(typeof(HwPluginRequiredParamCondition))]
    [JsonSerializable(typeof(HwPluginFunctionResponse))]
    [JsonSerializable(typeof(HwPluginFunctionErrorInfo))]

    // Lists
    [JsonSerializable(typeof(List<AccessoryEvent>))]
    [JsonSerializable(typeof(List<AccessoryFunction>))]
    [JsonSerializable(typeof(List<AccessoryFunctionResponse>))]
    [JsonSerializable(typeof(List<AccessoryInfo>))]
    [JsonSerializable(typeof(List<AccessoryMetadata>))]
    [JsonSerializable(typeof(List<AccessorySetting>))]
    [JsonSerializable(typeof(List<AccessorySettingParam>))]
    [JsonSerializable(typeof(List<AccessoryStatus>))]
    [JsonSerializable(typeof(List<BulkUpdateSetting>))]
    [JsonSerializable(typeof(List<BulkUpdateSettingParam>))]
    [JsonSerializable(typeof(List<ConnectedDevice>))]
    [JsonSerializable(typeof(List<ErrorInfo>))]
    [JsonSerializable(typeof(List<HardwareId>))]
    [JsonSerializable(typeof(List<HardwareReturnCode>))]
    [JsonSerializable(typeof(List<HwPluginFunction>))]
    [JsonSerializable(typeof(List<HwPluginEvent>))]
    [JsonSerializable(typeof(List<HwPluginParameter>))]
    [JsonSerializable(typeof(List<HwPluginRequiredParamCondition>))]
    [JsonSerializable(typeof(List<HwPluginFunctionErrorInfo>))]

    // Primitives
    [JsonSerializable(typeof(int))]
    [JsonSerializable(typeof(double))]
    [JsonSerializable(typeof(bool))]
    [JsonSerializable(typeof(string))]
    [JsonSerializable(typeof(Dictionary<string, double>))]
    public partial class TsmsJsonContext : JsonSerializerContext
    {
    }
}
