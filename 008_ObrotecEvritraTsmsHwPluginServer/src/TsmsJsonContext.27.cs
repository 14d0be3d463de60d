/*
 * Supplies System.Text.Json metadata and direct writers for the plugin manifest's parameter and
 * required-parameter-condition types, the ReturnCode enum and its nullable form, a
 * string-to-double dictionary and a list of accessory info. Each Create_ method first asks
 * TryGetTypeInfoForRuntimeCustomConverter whether the options already carry a converter for the
 * type, builds metadata through JsonMetadataServices only when none is found, and in both cases
 * marks this context as the originating resolver. The public properties cache the resolved type
 * info in backing fields on first read. The serialize handlers write straight to a Utf8JsonWriter
 * using the shared PropName_ names and leave out members whose value is null.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Obrotec.Evritra.Tsms.HwPluginServer.Api.Accessories.JsonModels;
using Obrotec.Evritra.Tsms.HwPluginServer.Manifest;

namespace Obrotec.Evritra.Tsms.HwPluginServer;

public partial class TsmsJsonContext : JsonSerializerContext
{
    /// <summary>
    /// Writes one parameter as a JSON object with its members in a fixed order: name, type,
    /// required, description, constraints, min_value, max_value, default_value, required_params.
    /// </summary>
    private void HwPluginParameterSerializeHandler(Utf8JsonWriter writer, global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginParameter? value)
    {
        // A null parameter becomes a JSON null rather than being skipped, so a null entry inside a
        // list keeps its place in the array.
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();

        {
            // A null string leaves the key out entirely instead of writing "name": null, so
            // readers see a missing property rather than an explicit null.
            string? propVal = value.Name;
            if (propVal != null)
            {
                writer.WriteString(PropName_name, propVal);
            }
        }

        {
            string? propVal = value.Type;
            if (propVal != null)
            {
                writer.WriteString(PropName_type, propVal);
            }
        }

        {
            // Required is a plain bool with no null check, so false is always written out as
            // "required": false.
            writer.WriteBoolean(PropName_required, value.Required);
        }

        {
            string? propVal = value.Description;
            if (propVal != null)
            {
                writer.WriteString(PropName_description, propVal);
            }
        }

        {
            // The list is handed to the list handler, which writes the JSON array right after the
            // property name written here.
            List<JsonElement>? propVal = value.Constraints;
            if (propVal != null)
            {
                writer.WritePropertyName(PropName_constraints);
                ListJsonElementSerializeHandler(writer, propVal);
            }
        }

        {
            // Only an absent nullable element is skipped. A present JsonElement that itself holds
            // JSON null is still written, so "min_value": null and a missing min_value stay
            // distinguishable on output.
            JsonElement? propVal = value.MinValue;
            if (propVal != null)
            {
                writer.WritePropertyName(PropName_min_value);
                JsonSerializer.Serialize(writer, propVal.Value, NullableJsonElement);
            }
        }

        {
            JsonElement? propVal = value.MaxValue;
            if (propVal != null)
            {
                writer.WritePropertyName(PropName_max_value);
                JsonSerializer.Serialize(writer, propVal.Value, NullableJsonElement);
            }
        }

        {
            JsonElement? propVal = value.DefaultValue;
            if (propVal != null)
            {
                writer.WritePropertyName(PropName_default_value);
                JsonSerializer.Serialize(writer, propVal.Value, NullableJsonElement);
            }
        }

        {
            List<HwPluginRequiredParamCondition>? propVal = value.RequiredParams;
            if (propVal != null)
            {
                writer.WritePropertyName(PropName_required_params);
                ListHwPluginRequiredParamConditionSerializeHandler(writer, propVal);
            }
        }

        writer.WriteEndObject();
    }

    /// <summary>
    /// Name and Type are marked as member initializers at positions 0 and 1, so deserialization
    /// collects them as arguments and assigns them through property initializers rather than
    /// passing them to a real constructor.
    /// </summary>
    private static JsonParameterInfoValues[] HwPluginParameterCtorParamInit() => [
        new()
            {
                Name = "Name",
                ParameterType = typeof(string),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Type",
                ParameterType = typeof(string),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            }
    ];
    /// <summary>
    /// With ObjectCreator left null, reading always goes through the parameterized creator. It runs
    /// the parameterless constructor and assigns ParamName from args[0], the slot that the single
    /// ctor-parameter entry declares at Position 0.
    /// </summary>
    private JsonTypeInfo<HwPluginRequiredParamCondition> Create_HwPluginRequiredParamCondition(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<HwPluginRequiredParamCondition>(options, out JsonTypeInfo<HwPluginRequiredParamCondition> jsonTypeInfo))
        {
            JsonObjectInfoValues<HwPluginRequiredParamCondition> objectInfo = new JsonObjectInfoValues<HwPluginRequiredParamCondition>
            {
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static args => new global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginRequiredParamCondition() { ParamName = (string)args[0] },
                PropertyMetadataInitializer = _ => HwPluginRequiredParamConditionPropInit(options),
                ConstructorParameterMetadataInitializer = HwPluginRequiredParamConditionCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(HwPluginRequiredParamCondition).GetConstructor(
                    bindingAttr: System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
                    binder: null,
                    types: [],
                    modifiers: null),
                SerializeHandler = HwPluginRequiredParamConditionSerializeHandler
            };

            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginRequiredParamCondition>(options, objectInfo);
            // A null NumberHandling means the options-level number handling applies to this type's
            // numeric members.
            jsonTypeInfo.NumberHandling = null;
        }

        // This is set on both branches, so even info built for a runtime custom converter reports
        // this context as its resolver.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
    /// <summary>
    /// Index 0 describes the int ValueCondition as "value_condition" and index 1 describes the
    /// string ParamName as "param_name". The ctor-parameter entry for ParamName is matched to the
    /// index 1 property by name.
    /// </summary>
    private static JsonPropertyInfo[] HwPluginRequiredParamConditionPropInit(JsonSerializerOptions options)
    {
        JsonPropertyInfo[] properties = new JsonPropertyInfo[2];

        var info0 = new JsonPropertyInfoValues<int>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginRequiredParamCondition),
            Converter = null,
            Getter = static obj => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginRequiredParamCondition)obj).ValueCondition,
            Setter = static (obj, value) => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginRequiredParamCondition)obj).ValueCondition = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "ValueCondition",
            JsonPropertyName = "value_condition",
            AttributeProviderFactory = static () => typeof(HwPluginRequiredParamCondition).GetProperty("ValueCondition", bindingAttr: System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(int), types: [], modifiers: null),
        };

        properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);

        var info1 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginRequiredParamCondition),
            Converter = null,
            Getter = static obj => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginRequiredParamCondition)obj).ParamName,
            Setter = static (obj, value) => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginRequiredParamCondition)obj).ParamName = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "ParamName",
            JsonPropertyName = "param_name",
            AttributeProviderFactory = static () => typeof(HwPluginRequiredParamCondition).GetProperty("ParamName", bindingAttr: System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: [], modifiers: null),
        };

        properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
        // Marking param_name required makes deserialization throw a JsonException when the key is
        // missing. The two nullability flags let the serializer reject a null value for it when
        // nullable annotations are respected.
        properties[1].IsRequired = true;
        properties[1].IsGetNullable = false;
        properties[1].IsSetNullable = false;

        return properties;
    }
    /// <summary>
    /// Writes value_condition before param_name, the same order as the property array.
    /// </summary>
    private void HwPluginRequiredParamConditionSerializeHandler(Utf8JsonWriter writer, global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginRequiredParamCondition? value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();

        {
            // The int is always written, so a zero condition appears as "value_condition": 0 and
            // is never omitted.
            writer.WriteNumber(PropName_value_condition, value.ValueCondition);
        }

        {
            string? propVal = value.ParamName;
            if (propVal != null)
            {
                writer.WriteString(PropName_param_name, propVal);
            }
        }

        writer.WriteEndObject();
    }

    /// <summary>
    /// A single entry at position 0, which is the index the creator lambda reads from args.
    /// </summary>
    private static JsonParameterInfoValues[] HwPluginRequiredParamConditionCtorParamInit() => [
        new()
            {
                Name = "ParamName",
                ParameterType = typeof(string),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            }
    ];
    /// <summary>
    /// The first read asks Options for the info and stores it in _ReturnCode. Later reads return
    /// that same cached instance.
    /// </summary>
    public JsonTypeInfo<ReturnCode> ReturnCode
    {
        get => _ReturnCode ??= (JsonTypeInfo<ReturnCode>)Options.GetTypeInfo(typeof(ReturnCode));
    }
    private JsonTypeInfo<ReturnCode> Create_ReturnCode(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<ReturnCode>(options, out JsonTypeInfo<ReturnCode> jsonTypeInfo))
        {
            // When the options carry no runtime converter for the enum, it falls back to the
            // library's default enum converter.
            jsonTypeInfo = JsonMetadataServices.CreateValueInfo<ReturnCode>(options, JsonMetadataServices.GetEnumConverter<ReturnCode>(options));
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
    public JsonTypeInfo<ReturnCode?> NullableReturnCode
    {
        get => _NullableReturnCode ??= (JsonTypeInfo<ReturnCode?>)Options.GetTypeInfo(typeof(ReturnCode?));
    }
    private JsonTypeInfo<ReturnCode?> Create_NullableReturnCode(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<ReturnCode?>(options, out JsonTypeInfo<ReturnCode?> jsonTypeInfo))
        {
            // The nullable converter wraps the ReturnCode converter: a null value reads and writes
            // as JSON null, and any other value is delegated to the enum converter.
            JsonConverter converter = JsonMetadataServices.GetNullableConverter<ReturnCode>(options);
            jsonTypeInfo = JsonMetadataServices.CreateValueInfo<ReturnCode?>(options, converter);
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
    public JsonTypeInfo<Dictionary<string, double>> DictionaryStringDouble
    {
        get => _DictionaryStringDouble ??= (JsonTypeInfo<Dictionary<string, double>>)Options.GetTypeInfo(typeof(Dictionary<string, double>));
    }
    private JsonTypeInfo<Dictionary<string, double>> Create_DictionaryStringDouble(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<Dictionary<string, double>>(options, out JsonTypeInfo<Dictionary<string, double>> jsonTypeInfo))
        {
            // The dictionary starts empty from ObjectCreator and is filled entry by entry on read.
            // Writing goes through the handler below.
            JsonCollectionInfoValues<Dictionary<string, double>> collectionInfo = new JsonCollectionInfoValues<Dictionary<string, double>>
            {
                ObjectCreator = static () => new Dictionary<string, double>(),
                SerializeHandler = DictionaryStringDoubleSerializeHandler
            };

            jsonTypeInfo = JsonMetadataServices.CreateDictionaryInfo<Dictionary<string, double>, string, double>(options, collectionInfo);
            // As with the object types, a null NumberHandling defers to the options for how the
            // double values are read and written.
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Each entry becomes one numeric property, in the dictionary's enumeration order, with its key
    /// written exactly as stored. For example, { "a": 1.5, "b": 2 } is written as {"a":1.5,"b":2}.
    /// </summary>
    private void DictionaryStringDoubleSerializeHandler(Utf8JsonWriter writer, Dictionary<string, double>? value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        foreach (KeyValuePair<string, double> entry in value)
        {
            // Utf8JsonWriter accepts only finite doubles, so a NaN or infinite value makes this
            // call throw instead of producing output.
            writer.WriteNumber(entry.Key, entry.Value);
        }

        writer.WriteEndObject();
    }
    /// <summary>
    /// The list starts empty from ObjectCreator and elements are appended as they are read. Writing
    /// is done by ListAccessoryInfoSerializeHandler.
    /// </summary>
    private JsonTypeInfo<List<AccessoryInfo>> Create_ListAccessoryInfo(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<List<AccessoryInfo>>(options, out JsonTypeInfo<List<AccessoryInfo>> jsonTypeInfo))
        {
            JsonCollectionInfoValues<List<AccessoryInfo>> collectionInfo = new JsonCollectionInfoValues<List<AccessoryInfo>>
            {
                ObjectCreator = static () => new List<AccessoryInfo>(),
                SerializeHandler = ListAccessoryInfoSerializeHandler
            };

            jsonTypeInfo = JsonMetadataServices.CreateListInfo<List<AccessoryInfo>, AccessoryInfo>(options, collectionInfo);
            // A null NumberHandling leaves number handling for the list's elements to the options.
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
}
