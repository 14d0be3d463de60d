/*
 * Declares a System.Text.Json source-generated serializer context covering the server's API
 * response and model types, the plugin manifest types, a few primitives, and the list and
 * dictionary shapes built from them. The attributes tell the source generator which types to emit
 * serialization metadata for. The generator fills in the other half of this partial class,
 * exposing a static Default instance with a typed metadata property for each registered type.
 * Passing that context, or one of its type properties, to JsonSerializer makes serialization run
 * on generated code instead of runtime reflection.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer;

using Obrotec.Evritra.Tsms.HwPluginServer.Api;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Status.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Accessories.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Reset.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Manifest;

using System.Collections.Generic;
using System.Text.Json.Serialization;

// These options apply to every registered type. A property whose value is null is left out of the
// output instead of being written as null. An enum is written as its underlying integer, so a
// member with value 3 becomes 3, not its name. Output has no indentation or line breaks. A type
// with no entry here, and not reachable through the properties of a listed type, has no metadata
// in this context and cannot be serialized through it, so each new model needs its own
// JsonSerializable line.
[JsonSourceGenerationOptions(DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, UseStringEnumConverter = false, WriteIndented = false)]
[JsonSerializable(typeof(PowerOnResponse))]
[JsonSerializable(typeof(PowerOffResponse))]
[JsonSerializable(typeof(ResetResponse))]
[JsonSerializable(typeof(ListenToEventResponse))]
[JsonSerializable(typeof(StopListenToEventResponse))]
[JsonSerializable(typeof(GetEventsResponse))]
[JsonSerializable(typeof(GetAccessoriesResponse))]
[JsonSerializable(typeof(AccessoryInfo))]
[JsonSerializable(typeof(GetStatusResponse))]
[JsonSerializable(typeof(AccessoryStatus))]
[JsonSerializable(typeof(GetMetadataResponse))]
[JsonSerializable(typeof(AccessoryMetadata))]
[JsonSerializable(typeof(AccessorySetting))]
[JsonSerializable(typeof(AccessorySettingParam))]
[JsonSerializable(typeof(AccessorySettingParamLimits))]
[JsonSerializable(typeof(BulkUpdateResponse))]
[JsonSerializable(typeof(BulkUpdateSetting))]
[JsonSerializable(typeof(BulkUpdateSettingParam))]
[JsonSerializable(typeof(BulkUpdateSettings))]
[JsonSerializable(typeof(UpdateMode))]
[JsonSerializable(typeof(GetErrorResponse))]
[JsonSerializable(typeof(GetFunctionsResponse))]
[JsonSerializable(typeof(ExecuteFunctionParam))]
[JsonSerializable(typeof(ExecuteFunctionResponse))]
[JsonSerializable(typeof(SetFunctionResponse))]
[JsonSerializable(typeof(AccessoryFunctionResponse))]
[JsonSerializable(typeof(AccessoryFunction))]
[JsonSerializable(typeof(ConnectedDevice))]
[JsonSerializable(typeof(ErrorInfo))]
[JsonSerializable(typeof(AccessoryEvent))]
[JsonSerializable(typeof(EventNames))]
[JsonSerializable(typeof(HardwareId))]
[JsonSerializable(typeof(double))]
[JsonSerializable(typeof(bool))]
[JsonSerializable(typeof(int))]
[JsonSerializable(typeof(string))]
[JsonSerializable(typeof(HardwareReturnCode))]
[JsonSerializable(typeof(GenericResponse))]
[JsonSerializable(typeof(Dictionary<string, double>))]
[JsonSerializable(typeof(HwPluginManifest))]
[JsonSerializable(typeof(HwPluginFunction))]
[JsonSerializable(typeof(HwPluginEvent))]
[JsonSerializable(typeof(List<HwPluginFunction>))]
[JsonSerializable(typeof(List<HwPluginEvent>))]
[JsonSerializable(typeof(List<HwPluginParameter>))]
[JsonSerializable(typeof(List<HwPluginRequiredParamCondition>))]
[JsonSerializable(typeof(List<HwPluginFunctionErrorInfo>))]
[JsonSerializable(typeof(HwPluginFunctionRequirements))]
[JsonSerializable(typeof(HwPluginParameter))]
[JsonSerializable(typeof(HwPluginRequiredParamCondition))]
[JsonSerializable(typeof(HwPluginFunctionResponse))]
[JsonSerializable(typeof(HwPluginFunctionErrorInfo))]
[JsonSerializable(typeof(List<Obrotec.Evritra.Tsms.HwPluginServer.Api.Status.JsonModels.AccessoryStatus>))]
[JsonSerializable(typeof(List<Obrotec.Evritra.Tsms.HwPluginServer.Api.Accessories.JsonModels.AccessoryInfo>))]
[JsonSerializable(typeof(List<Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessoryMetadata>))]
[JsonSerializable(typeof(List<Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySetting>))]
[JsonSerializable(typeof(List<Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySettingParam>))]
[JsonSerializable(typeof(List<Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels.BulkUpdateSetting>))]
[JsonSerializable(typeof(List<Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels.BulkUpdateSettingParam>))]
[JsonSerializable(typeof(List<Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels.ErrorInfo>))]
[JsonSerializable(typeof(List<Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.AccessoryFunction>))]
[JsonSerializable(typeof(List<Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ConnectedDevice>))]
[JsonSerializable(typeof(List<Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.AccessoryFunctionResponse>))]
[JsonSerializable(typeof(List<Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels.AccessoryEvent>))]
[JsonSerializable(typeof(List<HardwareId>))]
[JsonSerializable(typeof(List<HardwareReturnCode>))]
public partial class TsmsJsonContext : JsonSerializerContext
{}
