/*
 * Provides compile-time System.Text.Json metadata for the plugin server's API request and response
 * models, its plugin manifest models, lists of both, and a few primitives and a string-to-double
 * dictionary. The source generator completes the empty partial class below with one JsonTypeInfo
 * property per listed type, reached through the generated Default instance. Callers pass these to
 * JsonSerializer instead of relying on runtime reflection. One shared set of options governs every
 * type in the context, so a change to them alters the JSON wire format of every endpoint and of
 * manifest reading.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer;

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

// Null properties are left out when writing, so readers of this output must treat a missing member
// like null. With UseStringEnumConverter false, enums are written as numbers by default. Output is
// compact, with no indentation. Types reachable from a listed type's properties also get generated
// metadata. A top-level type that is not listed and not reachable has no metadata in this context,
// so serializing it through the context fails. A new API model therefore needs its own
// JsonSerializable line here, plus a List line if it is sent as a bare list.
[JsonSourceGenerationOptions(
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    UseStringEnumConverter = false,
    WriteIndented = false)]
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
public partial class TsmsJsonContext : JsonSerializerContext { }
