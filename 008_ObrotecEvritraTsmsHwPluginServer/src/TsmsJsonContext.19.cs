/*
 * Declares the compile-time System.Text.Json serializer context that covers the API reply models,
 * their nested parts and the plugin manifest types. The source generator fills in this partial
 * class from the attribute list, building serialization metadata for each listed type and for the
 * property types reachable from them. Lists and primitives such as int, double, bool, string and
 * Dictionary<string, double> are registered as well, so they can be passed to the context as
 * top-level values. Shared options from the final attribute apply to every registered type: null
 * members are left out, enums are written as numbers, and output is compact on one line.
 */
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Manifest;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Obrotec.Evritra.Tsms.HwPluginServer
{
	// Example of the options at work: a GetAccessoriesResponse built with Source "x", ReturnCode 0
	// and Accessories null writes {"source":"x","return_code":0}. Only the null member is dropped;
	// the non-nullable int is kept even when it is 0. With UseStringEnumConverter false,
	// BulkUpdateResponse.Mode set to performance writes 1 and quality writes 0, so reordering the
	// UpdateMode members changes the numbers sent. A new model, or a new List of one that is
	// serialized on its own, needs a matching entry here, or this context holds no metadata for
	// it.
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
	[JsonSerializable(typeof(Api.GenericResponse))]
	[JsonSerializable(typeof(Api.Accessories.JsonModels.GetAccessoriesResponse))]
	[JsonSerializable(typeof(Api.Error.JsonModels.GetErrorResponse))]
	[JsonSerializable(typeof(Api.Events.JsonModels.GetEventsResponse))]
	[JsonSerializable(typeof(Api.Functions.JsonModels.GetFunctionsResponse))]
	[JsonSerializable(typeof(Api.Metadata.JsonModels.GetMetadataResponse))]
	[JsonSerializable(typeof(Api.Status.JsonModels.GetStatusResponse))]
	[JsonSerializable(typeof(Api.HardwareId))]
	[JsonSerializable(typeof(Api.Power.JsonModels.HardwareReturnCode))]
	[JsonSerializable(typeof(Api.Events.JsonModels.ListenToEventResponse))]
	[JsonSerializable(typeof(Api.Power.JsonModels.PowerOffResponse))]
	[JsonSerializable(typeof(Api.Power.JsonModels.PowerOnResponse))]
	[JsonSerializable(typeof(Api.Reset.JsonModels.ResetResponse))]
	[JsonSerializable(typeof(Api.Functions.JsonModels.SetFunctionResponse))]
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
	[JsonSerializable(typeof(List<HwPluginParameter> ))]
	[JsonSerializable(typeof(List<HwPluginRequiredParamCondition> ))]
	[JsonSerializable(typeof(List<HwPluginFunctionErrorInfo> ))]
	[JsonSerializable(typeof(int))]
	[JsonSerializable(typeof(double))]
	[JsonSerializable(typeof(bool))]
	[JsonSerializable(typeof(string))]
	[JsonSerializable(typeof(Dictionary<string, double>))]
	[JsonSourceGenerationOptions(DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, UseStringEnumConverter = false, WriteIndented = false)]
	public partial class TsmsJsonContext : JsonSerializerContext { }
}
