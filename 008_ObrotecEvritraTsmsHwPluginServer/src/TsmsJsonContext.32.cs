/*
 * Declares a System.Text.Json source-generated serializer context. At compile time the generator
 * emits serialization metadata for every type listed on the class: the API request and response
 * models, the manifest models, the List forms of many of them, and the primitives and
 * Dictionary<string, double> used at top level. Callers pass the generated
 * TsmsJsonContext.Default, or one of its per-type properties, to JsonSerializer so that no runtime
 * reflection is needed. A type with no metadata here cannot be serialized through this context and
 * fails at run time, so a new model must gain its own JsonSerializable entry.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;
    using global::Obrotec.Evritra.Tsms.HwPluginServer;
    using global::Obrotec.Evritra.Tsms.HwPluginServer.Api;
    using global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Accessories.JsonModels;
    using global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels;
    using global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels;
    using global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels;
    using global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels;
    using global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels;
    using global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels;
    using global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Reset.JsonModels;
    using global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Status.JsonModels;
    using global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest;
    
    // These options apply to every listed type. With UseStringEnumConverter off, enums are read
    // and written as numbers unless a type has its own converter. WhenWritingNull drops only null
    // properties, not empty ones. For example, an HwPluginEvent whose Parameters is null writes
    // just {"name":"x"}, while an HwPluginFunction with its default empty Parameters still writes
    // "parameters":[]. WriteIndented off keeps output on a single line without extra whitespace.
    // Reading is unaffected by the ignore condition: an absent nullable key simply stays null.
    [JsonSourceGenerationOptions(UseStringEnumConverter=false, DefaultIgnoreCondition=JsonIgnoreCondition.WhenWritingNull, WriteIndented=false)]
    [JsonSerializable(typeof(AccessoryEvent))]
    [JsonSerializable(typeof(AccessoryFunctionResponse))]
    [JsonSerializable(typeof(AccessoryFunction))]
    [JsonSerializable(typeof(AccessoryInfo))]
    [JsonSerializable(typeof(AccessoryMetadata))]
    [JsonSerializable(typeof(AccessorySettingParamLimits))]
    [JsonSerializable(typeof(AccessorySettingParam))]
    [JsonSerializable(typeof(AccessorySetting))]
    [JsonSerializable(typeof(AccessoryStatus))]
    [JsonSerializable(typeof(BulkUpdateResponse))]
    [JsonSerializable(typeof(BulkUpdateSetting))]
    [JsonSerializable(typeof(BulkUpdateSettingParam))]
    [JsonSerializable(typeof(BulkUpdateSettings))]
    [JsonSerializable(typeof(ConnectedDevice))]
    [JsonSerializable(typeof(ErrorInfo))]
    [JsonSerializable(typeof(EventNames))]
    [JsonSerializable(typeof(ExecuteFunctionParam))]
    [JsonSerializable(typeof(ExecuteFunctionResponse))]
    [JsonSerializable(typeof(GenericResponse))]
    [JsonSerializable(typeof(GetAccessoriesResponse))]
    [JsonSerializable(typeof(GetErrorResponse))]
    [JsonSerializable(typeof(GetEventsResponse))]
    [JsonSerializable(typeof(GetFunctionsResponse))]
    [JsonSerializable(typeof(GetMetadataResponse))]
    [JsonSerializable(typeof(GetStatusResponse))]
    [JsonSerializable(typeof(HardwareId))]
    [JsonSerializable(typeof(HardwareReturnCode))]
    [JsonSerializable(typeof(ListenToEventResponse))]
    [JsonSerializable(typeof(PowerOffResponse))]
    [JsonSerializable(typeof(PowerOnResponse))]
    [JsonSerializable(typeof(ResetResponse))]
    [JsonSerializable(typeof(SetFunctionResponse))]
    [JsonSerializable(typeof(StopListenToEventResponse))]
    [JsonSerializable(typeof(UpdateMode))]
    [JsonSerializable(typeof(List<AccessoryEvent>))]
    [JsonSerializable(typeof(List<AccessoryFunctionResponse>))]
    [JsonSerializable(typeof(List<AccessoryFunction>))]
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
    [JsonSerializable(typeof(HwPluginEvent))]
    [JsonSerializable(typeof(HwPluginFunctionErrorInfo))]
    [JsonSerializable(typeof(HwPluginFunctionRequirements))]
    [JsonSerializable(typeof(HwPluginFunctionResponse))]
    [JsonSerializable(typeof(HwPluginFunction))]
    [JsonSerializable(typeof(HwPluginManifest))]
    [JsonSerializable(typeof(HwPluginParameter))]
    [JsonSerializable(typeof(HwPluginRequiredParamCondition))]
    [JsonSerializable(typeof(List<HwPluginEvent>))]
    [JsonSerializable(typeof(List<HwPluginFunctionErrorInfo>))]
    [JsonSerializable(typeof(List<HwPluginFunction>))]
    [JsonSerializable(typeof(List<HwPluginParameter>))]
    [JsonSerializable(typeof(List<HwPluginRequiredParamCondition>))]
    [JsonSerializable(typeof(double))]
    [JsonSerializable(typeof(Dictionary<string, double>))]
    [JsonSerializable(typeof(int))]
    [JsonSerializable(typeof(bool))]
    [JsonSerializable(typeof(string))]
    public partial class TsmsJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
    }
}
