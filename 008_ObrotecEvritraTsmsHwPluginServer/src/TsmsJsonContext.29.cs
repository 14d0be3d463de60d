/*
 * Gives System.Text.Json compile-time serialization metadata for the plugin server's API request
 * and response models and for its plugin manifest types. At build time the JSON source generator
 * fills in the rest of the partial context class below, so serialization needs no run-time
 * reflection. Callers pass the context, or one of its generated type-info properties, to
 * JsonSerializer. A type must be listed in the attributes to be handled this way; a type left out
 * fails at run time rather than at build time.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer;

using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Obrotec.Evritra.Tsms.HwPluginServer.Api;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Accessories.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Status.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Reset.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Manifest;

// These options apply to every listed type: output is written on one line, and properties whose
// value is null are left out, so a null field is absent from the JSON rather than written as null.
// With UseStringEnumConverter set to false, enums are written as numbers unless a converter is set
// elsewhere. The List types and the primitives are registered on their own so that bare lists,
// single values and the string-to-double dictionary can be serialized at the top level. The class
// must stay partial so the generator can add its half.
[JsonSourceGenerationOptions(
    WriteIndented = false,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    UseStringEnumConverter = false)]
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
[JsonSerializable(typeof(int))]
[JsonSerializable(typeof(double))]
[JsonSerializable(typeof(bool))]
[JsonSerializable(typeof(string))]
[JsonSerializable(typeof(Dictionary<string, double>))]
public partial class TsmsJsonContext : JsonSerializerContext
{
}
