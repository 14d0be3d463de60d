using System.Collections.Generic;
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

namespace Obrotec.Evritra.Tsms.HwPluginServer;

/// <summary>
/// Source-generated JSON serialization context for the Named Pipe TSMS plugin.
/// All JSON models used in the API are declared here so the source generator
/// produces serializers at compile time (no runtime reflection).
/// </summary>
[JsonSourceGenerationOptions(
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    UseStringEnumConverter = false,
    WriteIndented = false)]
[JsonSerializable(typeof(GetAccessoriesResponse))]
[JsonSerializable(typeof(GetMetadataResponse))]
[JsonSerializable(typeof(AccessoryMetadata))]
[JsonSerializable(typeof(AccessorySetting))]
[JsonSerializable(typeof(AccessorySettingParam))]
[JsonSerializable(typeof(AccessorySettingParamLimits))]
[JsonSerializable(typeof(ListenToEventResponse))]
[JsonSerializable(typeof(StopListenToEventResponse))]
[JsonSerializable(typeof(AccessoryEvent))]
[JsonSerializable(typeof(GetEventsResponse))]
[JsonSerializable(typeof(GetFunctionsResponse))]
[JsonSerializable(typeof(AccessoryFunction))]
[JsonSerializable(typeof(AccessoryFunctionResponse))]
[JsonSerializable(typeof(ConnectedDevice))]
[JsonSerializable(typeof(ExecuteFunctionParam))]
[JsonSerializable(typeof(ExecuteFunctionResponse))]
[JsonSerializable(typeof(PowerOffResponse))]
[JsonSerializable(typeof(PowerOnResponse))]
[JsonSerializable(typeof(HardwareReturnCode))]
[JsonSerializable(typeof(ResetResponse))]
[JsonSerializable(typeof(SetFunctionResponse))]
[JsonSerializable(typeof(ErrorInfo))]
[JsonSerializable(typeof(GetErrorResponse))]
[JsonSerializable(typeof(GetStatusResponse))]
[JsonSerializable(typeof(AccessoryStatus))]
[JsonSerializable(typeof(HardwareId))]
[JsonSerializable(typeof(AccessoryInfo))]
[JsonSerializable(typeof(BulkUpdateResponse))]
[JsonSerializable(typeof(UpdateMode))]
[JsonSerializable(typeof(BulkUpdateSetting))]
[JsonSerializable(typeof(BulkUpdateSettingParam))]
[JsonSerializable(typeof(BulkUpdateSettings))]
[JsonSerializable(typeof(EventNames))]
[JsonSerializable(typeof(GenericResponse))]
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
// Manifest classes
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
