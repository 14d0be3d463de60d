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

// Source-generated JSON serialization context for the TSMS hardware plugin server.
// AOT-safe: generates serialization/deserialization code for all TSMS API models at compile time.
[JsonSourceGenerationOptions(UseStringEnumConverter = false, WriteIndented = false,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
[JsonSerializable(typeof(Api.Accessories.JsonModels.AccessoryInfo))]
[JsonSerializable(typeof(List<AccessoryInfo>))]
[JsonSerializable(typeof(Api.Accessories.JsonModels.GetAccessoriesResponse))]
[JsonSerializable(typeof(Api.Events.JsonModels.AccessoryEvent))]
[JsonSerializable(typeof(List<AccessoryEvent>))]
[JsonSerializable(typeof(Api.Events.JsonModels.GetEventsResponse))]
[JsonSerializable(typeof(Api.Events.JsonModels.ListenToEventResponse))]
[JsonSerializable(typeof(Api.Events.JsonModels.StopListenToEventResponse))]
[JsonSerializable(typeof(EventNames))]
[JsonSerializable(typeof(AccessoryFunction))]
[JsonSerializable(typeof(List<AccessoryFunction>))]
[JsonSerializable(typeof(Api.Functions.JsonModels.AccessoryFunctionResponse))]
[JsonSerializable(typeof(List<AccessoryFunctionResponse>))]
[JsonSerializable(typeof(ConnectedDevice))]
[JsonSerializable(typeof(List<ConnectedDevice>))]
[JsonSerializable(typeof(ExecuteFunctionParam))]
[JsonSerializable(typeof(ExecuteFunctionResponse))]
[JsonSerializable(typeof(GetFunctionsResponse))]
[JsonSerializable(typeof(SetFunctionResponse))]
[JsonSerializable(typeof(AccessoryMetadata))]
[JsonSerializable(typeof(List<AccessoryMetadata>))]
[JsonSerializable(typeof(GetMetadataResponse))]
[JsonSerializable(typeof(AccessorySetting))]
[JsonSerializable(typeof(List<AccessorySetting>))]
[JsonSerializable(typeof(AccessorySettingParam))]
[JsonSerializable(typeof(List<AccessorySettingParam>))]
[JsonSerializable(typeof(AccessorySettingParamLimits))]
[JsonSerializable(typeof(AccessoryStatus))]
[JsonSerializable(typeof(List<AccessoryStatus>))]
[JsonSerializable(typeof(GetStatusResponse))]
[JsonSerializable(typeof(GenericResponse))]
[JsonSerializable(typeof(BulkUpdateResponse))]
[JsonSerializable(typeof(BulkUpdateSetting))]
[JsonSerializable(typeof(List<BulkUpdateSetting>))]
[JsonSerializable(typeof(BulkUpdateSettingParam))]
[JsonSerializable(typeof(List<BulkUpdateSettingParam>))]
[JsonSerializable(typeof(BulkUpdateSettings))]
[JsonSerializable(typeof(PowerOnResponse))]
[JsonSerializable(typeof(PowerOffResponse))]
[JsonSerializable(typeof(HardwareReturnCode))]
[JsonSerializable(typeof(List<HardwareReturnCode>))]
[JsonSerializable(typeof(ResetResponse))]
[JsonSerializable(typeof(HardwareId))]
[JsonSerializable(typeof(List<HardwareId>))]
[JsonSerializable(typeof(GetErrorResponse))]
[JsonSerializable(typeof(ErrorInfo))]
[JsonSerializable(typeof(List<ErrorInfo>))]
[JsonSerializable(typeof(UpdateMode))]
[JsonSerializable(typeof(HwPluginManifest))]
[JsonSerializable(typeof(HwPluginFunction))]
[JsonSerializable(typeof(List<HwPluginFunction>))]
[JsonSerializable(typeof(HwPluginEvent))]
[JsonSerializable(typeof(List<HwPluginEvent>))]
[JsonSerializable(typeof(HwPluginFunctionRequirements))]
[JsonSerializable(typeof(HwPluginParameter))]
[JsonSerializable(typeof(List<HwPluginParameter>))]
[JsonSerializable(typeof(HwPluginRequiredParamCondition))]
[JsonSerializable(typeof(List<HwPluginRequiredParamCondition>))]
[JsonSerializable(typeof(HwPluginFunctionResponse))]
[JsonSerializable(typeof(HwPluginFunctionErrorInfo))]
[JsonSerializable(typeof(List<HwPluginFunctionErrorInfo>))]
[JsonSerializable(typeof(int))]
[JsonSerializable(typeof(double))]
[JsonSerializable(typeof(bool))]
[JsonSerializable(typeof(string))]
[JsonSerializable(typeof(Dictionary<string, double>))]
public partial class TsmsJsonContext : JsonSerializerContext;
