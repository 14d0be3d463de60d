#nullable disable
namespace Obrotec.Evritra.Tsms.HwPluginServer
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Text.Json.Serialization;

    /// <summary>
    /// Source-generated System.Text.Json serialization context for all TSMS hardware plugin types.
    /// Provides ahead-of-time JSON serialization and deserialization, eliminating runtime reflection.
    /// </summary>
    [JsonSourceGenerationOptions(
        WriteIndented = false,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        UseStringEnumConverter = false
    )]
    [JsonSerializable(typeof(Api.Functions.JsonModels.SetFunctionResponse))]
    [JsonSerializable(typeof(Api.GenericResponse))]
    [JsonSerializable(typeof(Api.HardwareId))]
    [JsonSerializable(typeof(Api.Events.JsonModels.AccessoryEvent))]
    [JsonSerializable(typeof(Api.Functions.JsonModels.AccessoryFunction))]
    [JsonSerializable(typeof(Api.Functions.JsonModels.AccessoryFunctionResponse))]
    [JsonSerializable(typeof(Api.Accessories.JsonModels.AccessoryInfo))]
    [JsonSerializable(typeof(Api.Metadata.JsonModels.AccessoryMetadata))]
    [JsonSerializable(typeof(Api.Metadata.JsonModels.AccessorySetting))]
    [JsonSerializable(typeof(Api.Metadata.JsonModels.AccessorySettingParam))]
    [JsonSerializable(typeof(Api.Metadata.JsonModels.AccessorySettingParamLimits))]
    [JsonSerializable(typeof(Api.Status.JsonModels.AccessoryStatus))]
    [JsonSerializable(typeof(Api.Bulk.JsonModels.BulkUpdateResponse))]
    [JsonSerializable(typeof(Api.Bulk.JsonModels.BulkUpdateSetting))]
    [JsonSerializable(typeof(Api.Bulk.JsonModels.BulkUpdateSettings))]
    [JsonSerializable(typeof(Api.Bulk.JsonModels.BulkUpdateSettingParam))]
    [JsonSerializable(typeof(Api.Functions.JsonModels.ConnectedDevice))]
    [JsonSerializable(typeof(Api.Error.JsonModels.ErrorInfo))]
    [JsonSerializable(typeof(Api.Events.JsonModels.EventNames))]
    [JsonSerializable(typeof(Api.Functions.JsonModels.ExecuteFunctionParam))]
    [JsonSerializable(typeof(Api.Functions.JsonModels.ExecuteFunctionResponse))]
    [JsonSerializable(typeof(Api.Accessories.JsonModels.GetAccessoriesResponse))]
    [JsonSerializable(typeof(Api.Error.JsonModels.GetErrorResponse))]
    [JsonSerializable(typeof(Api.Events.JsonModels.GetEventsResponse))]
    [JsonSerializable(typeof(Api.Functions.JsonModels.GetFunctionsResponse))]
    [JsonSerializable(typeof(Api.Metadata.JsonModels.GetMetadataResponse))]
    [JsonSerializable(typeof(Api.Status.JsonModels.GetStatusResponse))]
    [JsonSerializable(typeof(Api.Power.JsonModels.HardwareReturnCode))]
    [JsonSerializable(typeof(Api.Events.JsonModels.ListenToEventResponse))]
    [JsonSerializable(typeof(Api.Power.JsonModels.PowerOffResponse))]
    [JsonSerializable(typeof(Api.Power.JsonModels.PowerOnResponse))]
    [JsonSerializable(typeof(Api.Reset.JsonModels.ResetResponse))]
    [JsonSerializable(typeof(Api.Events.JsonModels.StopListenToEventResponse))]
    [JsonSerializable(typeof(Api.Bulk.JsonModels.UpdateMode))]
    [JsonSerializable(typeof(List<Api.Events.JsonModels.AccessoryEvent>))]
    [JsonSerializable(typeof(List<Api.Functions.JsonModels.AccessoryFunction>))]
    [JsonSerializable(typeof(List<Api.Functions.JsonModels.AccessoryFunctionResponse>))]
    [JsonSerializable(typeof(List<Api.Accessories.JsonModels.AccessoryInfo>))]
    [JsonSerializable(typeof(List<Api.Metadata.JsonModels.AccessoryMetadata>))]
    [JsonSerializable(typeof(List<Api.Metadata.JsonModels.AccessorySetting>))]
    [JsonSerializable(typeof(List<Api.Metadata.JsonModels.AccessorySettingParam>))]
    [JsonSerializable(typeof(List<Api.Status.JsonModels.AccessoryStatus>))]
    [JsonSerializable(typeof(List<Api.Bulk.JsonModels.BulkUpdateSetting>))]
    [JsonSerializable(typeof(List<Api.Bulk.JsonModels.BulkUpdateSettingParam>))]
    [JsonSerializable(typeof(List<Api.Functions.JsonModels.ConnectedDevice>))]
    [JsonSerializable(typeof(List<Api.Error.JsonModels.ErrorInfo>))]
    [JsonSerializable(typeof(List<Api.HardwareId>))]
    [JsonSerializable(typeof(List<Api.Power.JsonModels.HardwareReturnCode>))]
    [JsonSerializable(typeof(Manifest.HwPluginManifest))]
    [JsonSerializable(typeof(Manifest.HwPluginFunction))]
    [JsonSerializable(typeof(Manifest.HwPluginEvent))]
    [JsonSerializable(typeof(Manifest.HwPluginFunctionRequirements))]
    [JsonSerializable(typeof(Manifest.HwPluginParameter))]
    [JsonSerializable(typeof(Manifest.HwPluginRequiredParamCondition))]
    [JsonSerializable(typeof(Manifest.HwPluginFunctionResponse))]
    [JsonSerializable(typeof(Manifest.HwPluginFunctionErrorInfo))]
    [JsonSerializable(typeof(List<Manifest.HwPluginFunction>))]
    [JsonSerializable(typeof(List<Manifest.HwPluginEvent>))]
    [JsonSerializable(typeof(List<Manifest.HwPluginParameter>))]
    [JsonSerializable(typeof(List<Manifest.HwPluginRequiredParamCondition>))]
    [JsonSerializable(typeof(List<Manifest.HwPluginFunctionErrorInfo>))]
    [JsonSerializable(typeof(int))]
    [JsonSerializable(typeof(double))]
    [JsonSerializable(typeof(bool))]
    [JsonSerializable(typeof(string))]
    [JsonSerializable(typeof(Dictionary<string, double>))]
    public partial class TsmsJsonContext : JsonSerializerContext
    {
    }
}
#nullable restore
