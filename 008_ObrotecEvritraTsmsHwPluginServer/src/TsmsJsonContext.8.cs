/*
 * Declares the System.Text.Json source-generation context that holds serialization metadata for
 * the plugin server's JSON payloads: host responses, the accessory, bulk, error, event, function,
 * metadata, power, reset and status models, the plugin manifest types, and the list and primitive
 * types they use. The attributes are read at build time, and the generator emits the rest of the
 * partial class, so the types are serialized without runtime reflection. A type handled through
 * this context needs generated metadata: any type not listed here and not reachable from a listed
 * type's members has none, and serializing it through the context fails. Each listed type also
 * gets its own typed metadata property on the generated class.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Obrotec.Evritra.Tsms.HwPluginServer.Api;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Accessories.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Reset.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Status.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Manifest;

namespace Obrotec.Evritra.Tsms.HwPluginServer
{
    // These options apply to every listed type. With UseStringEnumConverter false, enum values are
    // written as their numeric values rather than their names, so a peer must expect numbers.
    // WriteIndented false writes compact output with no whitespace between tokens. WhenWritingNull
    // leaves null properties out of the JSON entirely, so a response with a null error field has
    // no such key, and readers must treat a missing key as null. The primitive registrations give
    // metadata for boxed int, double, bool and string values whose declared type is only object,
    // as in a generic dictionary.
    [JsonSourceGenerationOptions(
        UseStringEnumConverter = false,
        WriteIndented = false,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
    // Models that hosts serialize
    [JsonSerializable(typeof(GenericResponse))]
    [JsonSerializable(typeof(GetAccessoriesResponse))]
    [JsonSerializable(typeof(GetStatusResponse))]
    [JsonSerializable(typeof(GetEventsResponse))]
    [JsonSerializable(typeof(GetFunctionsResponse))]
    [JsonSerializable(typeof(GetMetadataResponse))]
    [JsonSerializable(typeof(GetErrorResponse))]
    [JsonSerializable(typeof(PowerOnResponse))]
    [JsonSerializable(typeof(PowerOffResponse))]
    [JsonSerializable(typeof(ResetResponse))]
    [JsonSerializable(typeof(SetFunctionResponse))]
    [JsonSerializable(typeof(ExecuteFunctionResponse))]
    [JsonSerializable(typeof(ListenToEventResponse))]
    [JsonSerializable(typeof(StopListenToEventResponse))]
    [JsonSerializable(typeof(BulkUpdateResponse))]

    // Intermediate models and enums
    [JsonSerializable(typeof(AccessoryInfo))]
    [JsonSerializable(typeof(AccessoryStatus))]
    [JsonSerializable(typeof(AccessoryMetadata))]
    [JsonSerializable(typeof(AccessorySetting))]
    [JsonSerializable(typeof(AccessorySettingParam))]
    [JsonSerializable(typeof(AccessorySettingParamLimits))]
    [JsonSerializable(typeof(AccessoryEvent))]
    [JsonSerializable(typeof(EventNames))]
    [JsonSerializable(typeof(AccessoryFunction))]
    [JsonSerializable(typeof(AccessoryFunctionResponse))]
    [JsonSerializable(typeof(ExecuteFunctionParam))]
    [JsonSerializable(typeof(ConnectedDevice))]
    [JsonSerializable(typeof(BulkUpdateSettings))]
    [JsonSerializable(typeof(BulkUpdateSetting))]
    [JsonSerializable(typeof(BulkUpdateSettingParam))]
    [JsonSerializable(typeof(UpdateMode))]
    [JsonSerializable(typeof(HardwareReturnCode))]
    [JsonSerializable(typeof(ErrorInfo))]
    [JsonSerializable(typeof(HardwareId))]

    // Manifest types
    [JsonSerializable(typeof(HwPluginManifest))]
    [JsonSerializable(typeof(HwPluginFunction))]
    [JsonSerializable(typeof(HwPluginEvent))]
    [JsonSerializable(typeof(HwPluginFunctionRequirements))]
    [JsonSerializable(typeof(HwPluginParameter))]
    [JsonSerializable(typeof(HwPluginRequiredParamCondition))]
    [JsonSerializable(typeof(HwPluginFunctionResponse))]
    [JsonSerializable(typeof(HwPluginFunctionErrorInfo))]
    // List types used by manifest parsing
    [JsonSerializable(typeof(System.Collections.Generic.List<HwPluginFunction>))]
    [JsonSerializable(typeof(System.Collections.Generic.List<HwPluginEvent>))]
    [JsonSerializable(typeof(System.Collections.Generic.List<HwPluginParameter>))]
    [JsonSerializable(typeof(System.Collections.Generic.List<HwPluginRequiredParamCondition>))]
    [JsonSerializable(typeof(System.Collections.Generic.List<HwPluginFunctionErrorInfo>))]

    // Primitive types for generic dict serialization
    [JsonSerializable(typeof(int))]
    [JsonSerializable(typeof(double))]
    [JsonSerializable(typeof(bool))]
    [JsonSerializable(typeof(string))]
    [JsonSerializable(typeof(System.Collections.Generic.List<AccessorySetting>))]
    [JsonSerializable(typeof(System.Collections.Generic.List<AccessorySettingParam>))]
    [JsonSerializable(typeof(System.Collections.Generic.List<BulkUpdateSettingParam>))]
    [JsonSerializable(typeof(System.Collections.Generic.List<BulkUpdateSetting>))]
    [JsonSerializable(typeof(System.Collections.Generic.List<AccessoryInfo>))]
    [JsonSerializable(typeof(System.Collections.Generic.List<AccessoryStatus>))]
    [JsonSerializable(typeof(System.Collections.Generic.List<AccessoryMetadata>))]
    [JsonSerializable(typeof(System.Collections.Generic.List<AccessoryEvent>))]
    [JsonSerializable(typeof(System.Collections.Generic.List<AccessoryFunction>))]
    [JsonSerializable(typeof(System.Collections.Generic.List<AccessoryFunctionResponse>))]
    [JsonSerializable(typeof(System.Collections.Generic.List<ConnectedDevice>))]
    [JsonSerializable(typeof(System.Collections.Generic.List<ErrorInfo>))]
    [JsonSerializable(typeof(System.Collections.Generic.List<HardwareReturnCode>))]
    [JsonSerializable(typeof(System.Collections.Generic.List<HardwareId>))]
    [JsonSerializable(typeof(System.Collections.Generic.Dictionary<string, double>))]
    public partial class TsmsJsonContext : JsonSerializerContext
    {
    }
}
