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
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer
{
    /// <summary>
    /// Pre-compiled JSON serialization context for the TSMS wire protocol.
    /// Eliminates runtime reflection-based serialization for all TSMS API messages.
    /// </summary>
    [JsonSourceGenerationOptions(
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        WriteIndented = false,
        UseStringEnumConverter = false)]

    // Api root-level types
    [JsonSerializable(typeof(GenericResponse))]
    [JsonSerializable(typeof(Obrotec.Evritra.Tsms.HwPluginServer.Api.HardwareId))]
    [JsonSerializable(typeof(List<Obrotec.Evritra.Tsms.HwPluginServer.Api.HardwareId>))]

    // Accessories
    [JsonSerializable(typeof(GetAccessoriesResponse))]
    [JsonSerializable(typeof(AccessoryInfo))]
    [JsonSerializable(typeof(List<AccessoryInfo>))]

    // Status
    [JsonSerializable(typeof(GetStatusResponse))]
    [JsonSerializable(typeof(AccessoryStatus))]
    [JsonSerializable(typeof(List<AccessoryStatus>))]

    // Metadata
    [JsonSerializable(typeof(GetMetadataResponse))]
    [JsonSerializable(typeof(AccessoryMetadata))]
    [JsonSerializable(typeof(AccessorySetting))]
    [JsonSerializable(typeof(AccessorySettingParam))]
    [JsonSerializable(typeof(AccessorySettingParamLimits))]
    [JsonSerializable(typeof(Dictionary<string, double>))]
    [JsonSerializable(typeof(List<AccessoryMetadata>))]
    [JsonSerializable(typeof(List<AccessorySetting>))]
    [JsonSerializable(typeof(List<AccessorySettingParam>))]

    // Bulk
    [JsonSerializable(typeof(BulkUpdateSetting))]
    [JsonSerializable(typeof(BulkUpdateSettings))]
    [JsonSerializable(typeof(BulkUpdateSettingParam))]
    [JsonSerializable(typeof(BulkUpdateResponse))]
    [JsonSerializable(typeof(UpdateMode))]
    [JsonSerializable(typeof(List<BulkUpdateSetting>))]
    [JsonSerializable(typeof(List<BulkUpdateSettingParam>))]

    // Functions
    [JsonSerializable(typeof(GetFunctionsResponse))]
    [JsonSerializable(typeof(AccessoryFunction))]
    [JsonSerializable(typeof(AccessoryFunctionResponse))]
    [JsonSerializable(typeof(AccessoryFunctionErrorInfo))]
    [JsonSerializable(typeof(ExecuteFunctionParam))]
    [JsonSerializable(typeof(ExecuteFunctionResponse))]
    [JsonSerializable(typeof(SetFunctionResponse))]
    [JsonSerializable(typeof(ConnectedDevice))]
    [JsonSerializable(typeof(List<AccessoryFunction>))]
    [JsonSerializable(typeof(List<AccessoryFunctionResponse>))]
    [JsonSerializable(typeof(List<ConnectedDevice>))]

    // Power
    [JsonSerializable(typeof(PowerOnResponse))]
    [JsonSerializable(typeof(PowerOffResponse))]
    [JsonSerializable(typeof(HardwareReturnCode))]
    [JsonSerializable(typeof(List<HardwareReturnCode>))]

    // Reset
    [JsonSerializable(typeof(ResetResponse))]

    // Events
    [JsonSerializable(typeof(GetEventsResponse))]
    [JsonSerializable(typeof(ListenToEventResponse))]
    [JsonSerializable(typeof(StopListenToEventResponse))]
    [JsonSerializable(typeof(AccessoryEvent))]
    [JsonSerializable(typeof(EventNames))]
    [JsonSerializable(typeof(List<AccessoryEvent>))]

    // Error
    [JsonSerializable(typeof(GetErrorResponse))]
    [JsonSerializable(typeof(ErrorInfo))]
    [JsonSerializable(typeof(List<ErrorInfo>))]

    // Manifest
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

    // Primitives
    [JsonSerializable(typeof(int))]
    [JsonSerializable(typeof(double))]
    [JsonSerializable(typeof(bool))]
    [JsonSerializable(typeof(string))]
    public partial class TsmsJsonContext : JsonSerializerContext
    {
    }
}
