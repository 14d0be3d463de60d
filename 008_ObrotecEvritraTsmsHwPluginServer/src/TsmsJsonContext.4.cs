/*
 * Defines a System.Text.Json source-generated serializer context that describes, at build time,
 * every hardware API request and response model, the plugin manifest models, their List forms and
 * a few primitive types. The partial class is left empty because the source generator fills it in.
 * For each listed type, the generator adds a typed metadata property that callers can pass to
 * JsonSerializer in place of runtime reflection. All serialization through this context shares the
 * options declared on the class.
 */
using System.Collections.Generic;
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
    // Null properties are omitted when writing, output is compact single-line JSON, and enums
    // without their own converter attribute are written as numbers rather than names. Only the
    // types listed below are known to this context. A List<T> or Dictionary needs its own entry
    // even when its element type is listed, which is why each collection shape appears separately.
    // Any other dictionary shape, such as a Dictionary<string, int>, is not covered. A new model
    // must be added here before it can be serialized this way. The int, double, bool and string
    // entries let values typed as object inside models, such as dictionary values or plugin
    // parameters, resolve at runtime to one of these known primitive types.
    [JsonSourceGenerationOptions(
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        WriteIndented = false,
        UseStringEnumConverter = false)]
    // Hardware API request/response types
    [JsonSerializable(typeof(AccessoryEvent))]
    [JsonSerializable(typeof(AccessoryFunction))]
    [JsonSerializable(typeof(AccessoryFunctionResponse))]
    [JsonSerializable(typeof(AccessoryInfo))]
    [JsonSerializable(typeof(AccessoryMetadata))]
    [JsonSerializable(typeof(AccessorySetting))]
    [JsonSerializable(typeof(AccessorySettingParam))]
    [JsonSerializable(typeof(AccessorySettingParamLimits))]
    [JsonSerializable(typeof(AccessoryStatus))]
    [JsonSerializable(typeof(BulkUpdateResponse))]
    [JsonSerializable(typeof(BulkUpdateSetting))]
    [JsonSerializable(typeof(BulkUpdateSettings))]
    [JsonSerializable(typeof(BulkUpdateSettingParam))]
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

    // Plugin manifest types
    [JsonSerializable(typeof(HwPluginManifest))]
    [JsonSerializable(typeof(HwPluginFunction))]
    [JsonSerializable(typeof(HwPluginEvent))]
    [JsonSerializable(typeof(HwPluginFunctionRequirements))]
    [JsonSerializable(typeof(HwPluginParameter))]
    [JsonSerializable(typeof(HwPluginRequiredParamCondition))]
    [JsonSerializable(typeof(HwPluginFunctionResponse))]
    [JsonSerializable(typeof(HwPluginFunctionErrorInfo))]
    [JsonSerializable(typeof(List<HwPluginFunction>))]
    [JsonSerializable(typeof(List<HwPluginEvent>))]
    [JsonSerializable(typeof(List<HwPluginParameter>))]
    [JsonSerializable(typeof(List<HwPluginRequiredParamCondition>))]
    [JsonSerializable(typeof(List<HwPluginFunctionErrorInfo>))]

    // Common primitive types used in dictionary values and plugin parameters
    [JsonSerializable(typeof(int))]
    [JsonSerializable(typeof(double))]
    [JsonSerializable(typeof(bool))]
    [JsonSerializable(typeof(string))]
    [JsonSerializable(typeof(Dictionary<string, double>))]
    public partial class TsmsJsonContext : JsonSerializerContext
    {
    }
}
