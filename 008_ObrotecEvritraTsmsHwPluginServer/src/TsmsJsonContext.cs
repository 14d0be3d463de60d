/*
 * Supplies System.Text.Json source-generated serialization metadata for the plugin server's API
 * request and response models, its manifest models, their List forms and a few standalone
 * primitives. Callers serialize and deserialize through the generated type info on this context
 * instead of runtime reflection. The generator writes the other half of the partial class, so this
 * file holds only options and type registrations. A model that needs its own top-level entry point
 * must be added as a JsonSerializable line, or this context has no generated property for it.
 */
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

// These options apply to every type registered below. With UseStringEnumConverter false, any enum
// is written as its underlying number unless the type or member carries its own converter.
// WhenWritingNull drops null properties from output, so a response whose optional error field is
// null omits that key entirely. WriteIndented false keeps the payload on one compact line. The
// List and primitive entries give callers direct generated properties for top-level arrays,
// scalars and the string-to-double dictionary.
[JsonSourceGenerationOptions(
UseStringEnumConverter = false,
DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
WriteIndented = false
)]
[JsonSerializable(typeof(HardwareReturnCode))]
[JsonSerializable(typeof(AccessoryEvent))]
[JsonSerializable(typeof(AccessoryFunction))]
[JsonSerializable(typeof(AccessoryFunctionResponse))]
[JsonSerializable(typeof(AccessoryInfo))]
[JsonSerializable(typeof(AccessoryMetadata))]
[JsonSerializable(typeof(AccessorySetting))]
[JsonSerializable(typeof(AccessorySettingParam))]
[JsonSerializable(typeof(AccessorySettingParamLimits))]
[JsonSerializable(typeof(AccessoryStatus))]
[JsonSerializable(typeof(UpdateMode))]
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
[JsonSerializable(typeof(ListenToEventResponse))]
[JsonSerializable(typeof(PowerOffResponse))]
[JsonSerializable(typeof(PowerOnResponse))]
[JsonSerializable(typeof(ResetResponse))]
[JsonSerializable(typeof(SetFunctionResponse))]
[JsonSerializable(typeof(StopListenToEventResponse))]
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
public partial class TsmsJsonContext : JsonSerializerContext;
