/*
 * Declares a System.Text.Json source-generated serializer context that covers the plugin server's
 * API request and response models, its manifest models, lists of them, a few primitives and a
 * string-to-double dictionary. At compile time the generator reads each JsonSerializable attribute
 * and emits type metadata, so serializing these types through this context needs no runtime
 * reflection. The class is partial and empty because the generator writes the other half. Output
 * is written without indentation, and properties whose value is null are left out.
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

// Each type passed to a serializer call together with this context must be listed here, including
// List<T> forms and primitives used as top-level values; a type without metadata here cannot be
// resolved through this context when such a call runs. Types reached only as properties of a
// listed type get metadata generated along with it. Because of WhenWritingNull, a null property is
// absent from the output rather than written as null, so readers must treat a missing key the same
// as null. Adding a new model type means adding its attribute here and rebuilding.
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
//Generic lists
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
//Manifest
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
//Primitive
[JsonSerializable(typeof(int))]
[JsonSerializable(typeof(double))]
[JsonSerializable(typeof(bool))]
[JsonSerializable(typeof(string))]
//Other
[JsonSerializable(typeof(Dictionary<string, double>))]
[JsonSourceGenerationOptions(WriteIndented = false, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
public partial class TsmsJsonContext : JsonSerializerContext;
