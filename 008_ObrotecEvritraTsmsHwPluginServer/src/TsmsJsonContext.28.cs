/*
 * Supplies System.Text.Json with ready-made metadata for the plugin server's API and manifest
 * models, so they can be read and written as JSON through this context. The attributes on the
 * partial class set the shared options and list every type the context can handle. In this part,
 * each Create_List method first asks the options for a runtime converter; if there is none, it
 * builds list metadata whose ObjectCreator gives an empty List for reading and whose
 * SerializeHandler writes the list. Each list handler writes null or a JSON array and passes every
 * element to that element type's own handler. Both Create_List paths mark this context as
 * OriginatingResolver.
 */
#pragma warning disable CS0162
#pragma warning disable IL2026, IL3050, IL2060, IL2072, IL3051
#pragma warning disable SYSLIB1034
namespace Obrotec.Evritra.Tsms.HwPluginServer
{
    // General defaults leave property names as declared and matched case-sensitively, with no
    // naming policy. UseStringEnumConverter = false keeps enums in their numeric form unless a
    // type or property carries its own converter. WhenWritingNull drops null-valued properties
    // when writing but still reads them. WriteIndented = false writes compact JSON with no line
    // breaks. The JsonSerializable entries register the models, their List forms, int, double,
    // bool, string and Dictionary<string, double>; only types in this list can be passed through
    // this context.
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(global::System.Text.Json.Serialization.JsonSerializerDefaults.General, UseStringEnumConverter = false, DefaultIgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull, WriteIndented = false)]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels.AccessoryEvent))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.AccessoryFunction))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.AccessoryFunctionResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Accessories.JsonModels.AccessoryInfo))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessoryMetadata))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySetting))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySettingParam))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySettingParamLimits))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Status.JsonModels.AccessoryStatus))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels.BulkUpdateResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels.BulkUpdateSetting))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels.BulkUpdateSettings))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels.BulkUpdateSettingParam))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ConnectedDevice))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels.ErrorInfo))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels.EventNames))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ExecuteFunctionParam))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ExecuteFunctionResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.GenericResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Accessories.JsonModels.GetAccessoriesResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels.GetErrorResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels.GetEventsResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.GetFunctionsResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.GetMetadataResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Status.JsonModels.GetStatusResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.HardwareId))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels.HardwareReturnCode))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels.ListenToEventResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels.PowerOffResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels.PowerOnResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Reset.JsonModels.ResetResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.SetFunctionResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels.StopListenToEventResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels.UpdateMode))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels.AccessoryEvent>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.AccessoryFunction>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.AccessoryFunctionResponse>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Accessories.JsonModels.AccessoryInfo>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessoryMetadata>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySetting>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySettingParam>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Status.JsonModels.AccessoryStatus>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels.BulkUpdateSetting>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels.BulkUpdateSettingParam>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ConnectedDevice>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels.ErrorInfo>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.HardwareId>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels.HardwareReturnCode>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginManifest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginFunction))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginEvent))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginFunctionRequirements))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginParameter))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginRequiredParamCondition))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginFunctionResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginFunctionErrorInfo))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginFunction>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginEvent>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginParameter>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginRequiredParamCondition>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginFunctionErrorInfo>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(int))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(double))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(bool))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(string))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.Dictionary<string, double>))]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Text.Json.SourceGeneration", "10.0.14.42308")]
    public partial class TsmsJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        // Writes a List<AccessoryInfo> as a JSON array in list order and hands each element to
        // AccessoryInfoSerializeHandler. For example, two accessories become [ {…}, {…} ], and an
        // empty list becomes [].
        private void ListAccessoryInfoSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Accessories.JsonModels.AccessoryInfo>? value)
        {
            // A null list is written as the JSON null token rather than as an empty array, so a
            // reader can still tell an absent list from one with zero items.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            // Opens the array on the same writer the caller passed in, so the element objects are
            // nested inside it; the matching WriteEndArray below must follow or the JSON is not
            // well-formed.
            writer.WriteStartArray();
            // Walks the list by index from 0 to Count - 1, so array order in the JSON is exactly
            // the list order; a list of zero items skips the loop and leaves just [].
            for (int i = 0; i < value.Count; i++)
            {
                // Each element goes through the single-item writer for AccessoryInfo; that method
                // decides how a null entry or a nested member is written, not this loop.
                AccessoryInfoSerializeHandler(writer, value[i]);
            }
            // Closes the array opened above after the last element, leaving the writer ready for
            // whatever value or property the caller writes next.
            writer.WriteEndArray();
        }

        // Returns the JSON metadata for List<BulkUpdateSetting>. It uses a converter found for
        // that type through the options when one exists, and otherwise builds list metadata backed
        // by ListBulkUpdateSettingSerializeHandler and an empty-list creator.
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels.BulkUpdateSetting>> Create_ListBulkUpdateSetting(global::System.Text.Json.JsonSerializerOptions options)
        {
            // When this call reports success, the jsonTypeInfo it returns is kept as is and the
            // list metadata below is not built; only the OriginatingResolver stamp after the if
            // block is still applied.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels.BulkUpdateSetting>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels.BulkUpdateSetting>> jsonTypeInfo))
            {
                // Collects what list metadata needs: how to create the collection when reading and
                // how to write it quickly when serializing.
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels.BulkUpdateSetting>> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels.BulkUpdateSetting>>
                {
                    // Reading JSON starts from this empty list and adds the parsed
                    // BulkUpdateSetting items to it in array order, so a JSON [] produces an empty
                    // list rather than null.
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels.BulkUpdateSetting>(),
                    SerializeHandler = ListBulkUpdateSettingSerializeHandler
                };
                // CreateListInfo takes both the list type and the element type; each array item is
                // then read with the BulkUpdateSetting metadata resolved through the same options.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels.BulkUpdateSetting>, global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels.BulkUpdateSetting>
                (options, objectInfo);
                // A null type-level NumberHandling sets no override for this list, so the
                // number-handling setting of the options in use applies.
                jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }
            // Set on both branches, so even converter-based metadata records this context as the
            // resolver that produced it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        // Serializes List<BulkUpdateSetting> item by item through
        // BulkUpdateSettingSerializeHandler. Three settings produce [ {…}, {…}, {…} ], and a null
        // list produces null.
        private void ListBulkUpdateSettingSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels.BulkUpdateSetting>? value)
        {
            // The null test comes before WriteStartArray; reversing them would leave an opened
            // array followed by a null token, which is invalid JSON.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                // Every setting object is written inside the current array, one after another,
                // with no separator logic here because the writer inserts commas between values
                // itself.
                BulkUpdateSettingSerializeHandler(writer, value[i]);
            }
            writer.WriteEndArray();
        }

        // Builds or fetches the metadata for List<BulkUpdateSettingParam> in the same two-step
        // way: a converter from the options if one is found, else list metadata that uses
        // ListBulkUpdateSettingParamSerializeHandler for writing.
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels.BulkUpdateSettingParam>> Create_ListBulkUpdateSettingParam(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels.BulkUpdateSettingParam>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels.BulkUpdateSettingParam>> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels.BulkUpdateSettingParam>> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels.BulkUpdateSettingParam>>
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels.BulkUpdateSettingParam>(),
                    SerializeHandler = ListBulkUpdateSettingParamSerializeHandler
                };
                // The element type argument here must stay BulkUpdateSettingParam to match the
                // list's item type; the element metadata is what reads each nested parameter
                // object.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels.BulkUpdateSettingParam>, global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels.BulkUpdateSettingParam>
                (options, objectInfo);
                jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        // Writes a parameter list as a JSON array and calls BulkUpdateSettingParamSerializeHandler
        // once per entry. For example, a list with one parameter becomes [ {…} ], and with no
        // parameters it becomes [].
        private void ListBulkUpdateSettingParamSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Bulk.JsonModels.BulkUpdateSettingParam>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            // Indexed access reads value[i] directly, so the list should not be changed by another
            // thread while it is being written.
            for (int i = 0; i < value.Count; i++)
            {
                BulkUpdateSettingParamSerializeHandler(writer, value[i]);
            }
            writer.WriteEndArray();
        }

        // Returns metadata for List<ErrorInfo>. A converter found for this type through the
        // options wins; otherwise the list info created here pairs an empty-list creator with
        // ListErrorInfoSerializeHandler.
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels.ErrorInfo>> Create_ListErrorInfo(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels.ErrorInfo>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels.ErrorInfo>> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels.ErrorInfo>> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels.ErrorInfo>>
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels.ErrorInfo>(),
                    SerializeHandler = ListErrorInfoSerializeHandler
                };
                // The second type argument binds each array item to ErrorInfo, so reading [ {…},
                // {…} ] yields a two-item list of ErrorInfo objects.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels.ErrorInfo>, global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels.ErrorInfo>
                (options, objectInfo);
                jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        // Writes a list of error entries as a JSON array, one ErrorInfoSerializeHandler call per
        // entry, or null when there is no list at all.
        private void ListErrorInfoSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels.ErrorInfo>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                // Delegates each error object so that its property layout, including nulls dropped
                // by the WhenWritingNull option, follows the ErrorInfo rules rather than anything
                // in this method.
                ErrorInfoSerializeHandler(writer, value[i]);
            }
            writer.WriteEndArray();
        }

        // Supplies metadata for List<AccessoryEvent>, taking a converter found through the options
        // first and falling back to list metadata whose writer is
        // ListAccessoryEventSerializeHandler.
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels.AccessoryEvent>> Create_ListAccessoryEvent(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels.AccessoryEvent>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels.AccessoryEvent>> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels.AccessoryEvent>> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels.AccessoryEvent>>
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels.AccessoryEvent>(),
                    SerializeHandler = ListAccessoryEventSerializeHandler
                };
                // Element metadata for AccessoryEvent drives how each incoming array item is
                // parsed into the list created by ObjectCreator.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels.AccessoryEvent>, global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels.AccessoryEvent>
                (options, objectInfo);
                jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        // Produces the JSON array form of a List<AccessoryEvent>. Items keep their list positions,
        // and a null list is written as null rather than [].
        private void ListAccessoryEventSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels.AccessoryEvent>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                // Each event is written as one array value through the single-item handler for
                // AccessoryEvent.
                AccessoryEventSerializeHandler(writer, value[i]);
            }
            writer.WriteEndArray();
        }

        // Creates the metadata for List<AccessoryFunction>; a converter found through the options
        // replaces the list info built here, and the context stamp below applies in either case.
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.AccessoryFunction>> Create_ListAccessoryFunction(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.AccessoryFunction>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.AccessoryFunction>> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.AccessoryFunction>> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.AccessoryFunction>>
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.AccessoryFunction>(),
                    SerializeHandler = ListAccessoryFunctionSerializeHandler
                };
                // Pairs List<AccessoryFunction> with its element type so deserialization reads
                // every array item as an AccessoryFunction and appends it.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.AccessoryFunction>, global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.AccessoryFunction>
                (options, objectInfo);
                jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        // Serializes a List<AccessoryFunction> to an array by handing every function to
        // AccessoryFunctionSerializeHandler, with null mapped to the JSON null literal.
        private void ListAccessoryFunctionSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.AccessoryFunction>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                // The single-item handler writes each function's members; this loop only decides
                // order and array framing.
                AccessoryFunctionSerializeHandler(writer, value[i]);
            }
            writer.WriteEndArray();
        }

        // Returns the metadata for List<AccessoryFunctionResponse>, built the same way as the
        // other list factories: a converter found through the options if present, else list info
        // with an empty-list creator and ListAccessoryFunctionResponseSerializeHandler as the
        // writer.
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.AccessoryFunctionResponse>> Create_ListAccessoryFunctionResponse(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.AccessoryFunctionResponse>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.AccessoryFunctionResponse>> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.AccessoryFunctionResponse>> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.AccessoryFunctionResponse>>
                {
                    // Deserializing an AccessoryFunctionResponse array starts from this new empty
                    // list, so each read gets its own list instance.
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.AccessoryFunctionResponse>(),
                    SerializeHandler = ListAccessoryFunctionResponseSerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.AccessoryFunctionResponse>, global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.AccessoryFunctionResponse>
                (options, objectInfo);
                // Clearing the type-level number handling lets numeric members inside the
                // responses follow the options' rule instead of one fixed for this list.
                jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }
            // Stamping this context here ties the returned metadata to this resolver, matching
            // what every other list factory in this class does before returning.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
#pragma warning restore IL2026, IL3050, IL2060, IL2072, IL3051
#pragma warning restore SYSLIB1034
#pragma warning restore CS0162
