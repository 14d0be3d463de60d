/*
 * Provides compile-time System.Text.Json metadata for reading and writing the plugin server's API
 * payloads and its hardware plugin manifest. Each JsonSerializable attribute makes the source
 * generator emit type information for that type and for the types reachable through its members,
 * and that generated code completes the partial class. Callers pass this context, or one of its
 * generated type properties, to JsonSerializer. A type that is neither listed nor reachable from a
 * listed type has no metadata here. Every registered type shares the options set in the source
 * generation attribute.
 */
using System.Collections.Concurrent;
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

// The List forms, Dictionary<string, double>, and the primitives int, double, bool and string are
// listed so that those shapes can be serialized directly as top-level values, not only as members
// of other models. The options attribute applies to every entry. Output is written without
// indentation. Enums are written as numbers unless a member or type has its own converter. A
// property whose value is null is left out, so a response with a null error field produces no key
// for it, while non-null defaults such as 0 or false are still written.
[JsonSerializable(typeof(GetEventsResponse))]
[JsonSerializable(typeof(GetFunctionsResponse))]
[JsonSerializable(typeof(GetMetadataResponse))]
[JsonSerializable(typeof(HardwareReturnCode))]
[JsonSerializable(typeof(PowerOnResponse))]
[JsonSerializable(typeof(ResetResponse))]
[JsonSerializable(typeof(PowerOffResponse))]
[JsonSerializable(typeof(AccessoryInfo))]
[JsonSerializable(typeof(GetAccessoriesResponse))]
[JsonSerializable(typeof(GetStatusResponse))]
[JsonSerializable(typeof(AccessoryStatus))]
[JsonSerializable(typeof(ExecuteFunctionParam))]
[JsonSerializable(typeof(ExecuteFunctionResponse))]
[JsonSerializable(typeof(AccessoryFunction))]
[JsonSerializable(typeof(AccessoryFunctionResponse))]
[JsonSerializable(typeof(SetFunctionResponse))]
[JsonSerializable(typeof(StopListenToEventResponse))]
[JsonSerializable(typeof(ListenToEventResponse))]
[JsonSerializable(typeof(EventNames))]
[JsonSerializable(typeof(GenericResponse))]
[JsonSerializable(typeof(ConnectedDevice))]
[JsonSerializable(typeof(AccessoryEvent))]
[JsonSerializable(typeof(ErrorInfo))]
[JsonSerializable(typeof(AccessorySetting))]
[JsonSerializable(typeof(AccessoryMetadata))]
[JsonSerializable(typeof(AccessorySettingParam))]
[JsonSerializable(typeof(HwPluginManifest))]
[JsonSerializable(typeof(AccessorySettingParamLimits))]
[JsonSerializable(typeof(HwPluginFunction))]
[JsonSerializable(typeof(HwPluginEvent))]
[JsonSerializable(typeof(HwPluginFunctionRequirements))]
[JsonSerializable(typeof(HwPluginParameter))]
[JsonSerializable(typeof(HwPluginRequiredParamCondition))]
[JsonSerializable(typeof(HwPluginFunctionResponse))]
[JsonSerializable(typeof(HwPluginFunctionErrorInfo))]
[JsonSerializable(typeof(GetErrorResponse))]
[JsonSerializable(typeof(BulkUpdateResponse))]
[JsonSerializable(typeof(BulkUpdateSettings))]
[JsonSerializable(typeof(BulkUpdateSetting))]
[JsonSerializable(typeof(BulkUpdateSettingParam))]
[JsonSerializable(typeof(List<HardwareId>))]
[JsonSerializable(typeof(HardwareId))]
[JsonSerializable(typeof(List<HardwareReturnCode>))]
[JsonSerializable(typeof(List<AccessoryFunctionResponse>))]
[JsonSerializable(typeof(List<AccessoryEvent>))]
[JsonSerializable(typeof(List<ConnectedDevice>))]
[JsonSerializable(typeof(List<ErrorInfo>))]
[JsonSerializable(typeof(List<AccessorySetting>))]
[JsonSerializable(typeof(List<AccessoryMetadata>))]
[JsonSerializable(typeof(List<AccessorySettingParam>))]
[JsonSerializable(typeof(List<HwPluginFunction>))]
[JsonSerializable(typeof(List<HwPluginEvent>))]
[JsonSerializable(typeof(List<HwPluginParameter>))]
[JsonSerializable(typeof(List<HwPluginRequiredParamCondition>))]
[JsonSerializable(typeof(List<HwPluginFunctionErrorInfo>))]
[JsonSerializable(typeof(List<BulkUpdateSetting>))]
[JsonSerializable(typeof(List<BulkUpdateSettingParam>))]
[JsonSerializable(typeof(List<AccessoryStatus>))]
[JsonSerializable(typeof(List<AccessoryFunction>))]
[JsonSerializable(typeof(List<AccessoryInfo>))]
[JsonSerializable(typeof(UpdateMode))]
[JsonSerializable(typeof(Dictionary<string, double>))]
[JsonSerializable(typeof(int))]
[JsonSerializable(typeof(double))]
[JsonSerializable(typeof(bool))]
[JsonSerializable(typeof(string))]
[JsonSourceGenerationOptions(WriteIndented = false, UseStringEnumConverter = false, DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
public partial class TsmsJsonContext : JsonSerializerContext
{
}
