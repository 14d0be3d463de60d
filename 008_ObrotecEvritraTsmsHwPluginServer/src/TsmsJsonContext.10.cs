/*
 * Provides a compile-time System.Text.Json serialization context for the plugin server's API
 * models: error, power, status, metadata, bulk update, function, event, connection, accessory,
 * reset and manifest types, plus a few primitives and a string-to-double dictionary. The JSON
 * source generator reads the JsonSerializable attributes below and fills in the partial
 * TsmsJsonContext class with metadata for each listed type. Serializer calls that pass this
 * context use that generated metadata rather than reflection. The context only describes the
 * listed types, so a new request or response model has to be added here before it can go through
 * this context. The single options attribute sets how every listed type is written.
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

// The options here apply to every type in the list. WhenWritingNull omits null-valued properties
// from the output, so a response whose optional error field is null is written without that key,
// and readers must treat an absent key as null. With UseStringEnumConverter false, enums such as
// UpdateMode are written as their numeric values, not their names. Changing either option changes
// the JSON that clients receive. WriteIndented false writes compact, single-line JSON.
[JsonSourceGenerationOptions(DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, UseStringEnumConverter = false, WriteIndented = false)]
[JsonSerializable(typeof(List<ErrorInfo>))] // support List<ErrorInfo>
[JsonSerializable(typeof(ErrorInfo))]
[JsonSerializable(typeof(GetErrorResponse))]
// power
[JsonSerializable(typeof(PowerOnResponse))]
[JsonSerializable(typeof(PowerOffResponse))]
[JsonSerializable(typeof(HardwareReturnCode))]
[JsonSerializable(typeof(List<HardwareReturnCode>))]
// Status
[JsonSerializable(typeof(GetStatusResponse))]
[JsonSerializable(typeof(AccessoryStatus))]
[JsonSerializable(typeof(List<AccessoryStatus>))]
// Metadata
[JsonSerializable(typeof(GetMetadataResponse))]
[JsonSerializable(typeof(AccessoryMetadata))]
[JsonSerializable(typeof(List<AccessoryMetadata>))]
[JsonSerializable(typeof(AccessorySetting))]
[JsonSerializable(typeof(List<AccessorySetting>))]
[JsonSerializable(typeof(AccessorySettingParam))]
[JsonSerializable(typeof(List<AccessorySettingParam>))]
[JsonSerializable(typeof(AccessorySettingParamLimits))]
// Accessory id
[JsonSerializable(typeof(HardwareId))]
[JsonSerializable(typeof(List<HardwareId>))]
// Bulk
[JsonSerializable(typeof(BulkUpdateResponse))]
[JsonSerializable(typeof(BulkUpdateSettings))]
[JsonSerializable(typeof(BulkUpdateSetting))]
[JsonSerializable(typeof(List<BulkUpdateSetting>))]
[JsonSerializable(typeof(BulkUpdateSettingParam))]
[JsonSerializable(typeof(List<BulkUpdateSettingParam>))]
[JsonSerializable(typeof(UpdateMode))]
// Functions
[JsonSerializable(typeof(GetFunctionsResponse))]
[JsonSerializable(typeof(AccessoryFunction))]
[JsonSerializable(typeof(List<AccessoryFunction>))]
[JsonSerializable(typeof(ExecuteFunctionResponse))]
[JsonSerializable(typeof(ExecuteFunctionParam))]
[JsonSerializable(typeof(AccessoryFunctionResponse))]
[JsonSerializable(typeof(List<AccessoryFunctionResponse>))]
[JsonSerializable(typeof(SetFunctionResponse))]
// Events
[JsonSerializable(typeof(GetEventsResponse))]
[JsonSerializable(typeof(AccessoryEvent))]
[JsonSerializable(typeof(List<AccessoryEvent>))]
[JsonSerializable(typeof(EventNames))]
[JsonSerializable(typeof(ListenToEventResponse))]
[JsonSerializable(typeof(StopListenToEventResponse))]
// Set Setting (usb class ids)
[JsonSerializable(typeof(Dictionary<string, double>))]
// Connection
[JsonSerializable(typeof(ConnectedDevice))]
[JsonSerializable(typeof(List<ConnectedDevice>))]
// Accessory info
[JsonSerializable(typeof(GetAccessoriesResponse))]
[JsonSerializable(typeof(AccessoryInfo))]
[JsonSerializable(typeof(List<AccessoryInfo>))]
// Reset
[JsonSerializable(typeof(ResetResponse))]
// manifest
[JsonSerializable(typeof(HwPluginManifest))]
[JsonSerializable(typeof(HwPluginFunction))]
[JsonSerializable(typeof(List<HwPluginFunction>))]
[JsonSerializable(typeof(HwPluginEvent))]
[JsonSerializable(typeof(List<HwPluginEvent>))]
[JsonSerializable(typeof(List<HwPluginParameter>))]
[JsonSerializable(typeof(HwPluginFunctionRequirements))]
[JsonSerializable(typeof(HwPluginRequiredParamCondition))]
[JsonSerializable(typeof(List<HwPluginRequiredParamCondition>))]
[JsonSerializable(typeof(HwPluginParameter))]
[JsonSerializable(typeof(HwPluginFunctionResponse))]
[JsonSerializable(typeof(HwPluginFunctionErrorInfo))]
[JsonSerializable(typeof(List<HwPluginFunctionErrorInfo>))]
[JsonSerializable(typeof(double))]
[JsonSerializable(typeof(int))]
[JsonSerializable(typeof(bool))]
[JsonSerializable(typeof(string))]
// Generic reponse object for operations not returning a full data type (ex: update fw)
[JsonSerializable(typeof(GenericResponse))]
public partial class TsmsJsonContext : JsonSerializerContext;
