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
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Status.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Reset.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Manifest;
using System.Text.Json;

namespace Obrotec.Evritra.Tsms.HwPluginServer
{
    /// <summary>
    /// Source-generated JSON serialization context for AOT and trimming compatibility
    /// </summary>
    [JsonSourceGenerationOptions(
        WriteIndented = false,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        UseStringEnumConverter = false)]
    // API response types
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
    // Collection types for JSON conversions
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
    // Manifest-specific types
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
}
