/*
 * Builds System.Text.Json contracts for a few list and value types, including
 * List<HwPluginRequiredParamCondition> from the manifest namespace, as one part of the
 * TsmsJsonContext partial class. Each Create_ method first calls
 * TryGetTypeInfoForRuntimeCustomConverter, so a converter registered in the options takes priority
 * over the default contract. Otherwise it builds list metadata with a direct serialize handler, or
 * value metadata around a built-in converter. Every resulting info records this context as its
 * originating resolver. The public properties fetch their info once through Options.GetTypeInfo
 * and cache it in a backing field.
 */
using System;
using Obrotec.Evritra.Tsms.HwPluginServer.Manifest;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Obrotec.Evritra.Tsms.HwPluginServer
{
///<summary>
///Source generated JsonSerializerContext.
///</summary>
    public partial class TsmsJsonContext : JsonSerializerContext
    {
        /// <summary>
        /// Builds the contract for List&lt;HwPluginRequiredParamCondition&gt;. Without a custom
        /// converter, the collection metadata pairs a creator that returns a new empty list with
        /// the array-writing handler below.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.List<HwPluginRequiredParamCondition>> Create_ListHwPluginRequiredParamCondition(JsonSerializerOptions options)
        {
            // If any converter in options.Converters accepts this exact list type, its value info
            // is returned unchanged and the list metadata is never built.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<HwPluginRequiredParamCondition>>(options, out JsonTypeInfo<global::System.Collections.Generic.List<HwPluginRequiredParamCondition>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.List<HwPluginRequiredParamCondition>> objectInfo = new()
                {
                    ObjectCreator = () => new System.Collections.Generic.List<Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginRequiredParamCondition>(),
                    SerializeHandler = ListHwPluginRequiredParamConditionSerializeHandler
                };
                // CreateListInfo takes the element type as a second argument, so elements are
                // handled with the options' HwPluginRequiredParamCondition contract.
                jsonTypeInfo = JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<HwPluginRequiredParamCondition>, HwPluginRequiredParamCondition>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }
            // This runs on both paths, including the custom-converter one, so the returned info
            // always names this context as the resolver that produced it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// A null list is written as JSON null and an empty list as []. Otherwise the elements are
        /// written in index order by HwPluginRequiredParamConditionSerializeHandler, so a list of
        /// three conditions becomes a three-entry array.
        /// </summary>
        private void ListHwPluginRequiredParamConditionSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.List<HwPluginRequiredParamCondition> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                HwPluginRequiredParamConditionSerializeHandler(writer, value[i]);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Follows the same steps as Create_ListHwPluginRequiredParamCondition, for a list of raw
        /// JsonElement values.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.List<JsonElement>> Create_ListJsonElement(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<JsonElement>>(options, out JsonTypeInfo<global::System.Collections.Generic.List<JsonElement>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.List<JsonElement>> objectInfo = new()
                {
                    ObjectCreator = () => new System.Collections.Generic.List<System.Text.Json.JsonElement>(),
                    SerializeHandler = ListJsonElementSerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<JsonElement>, global::System.Text.Json.JsonElement>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// A null list becomes JSON null. Otherwise each element is written inside a single array.
        /// </summary>
        private void ListJsonElementSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.List<JsonElement> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                // Each element goes through JsonSerializer with the JsonElement property's info.
                // That info is obtained via Options, so a custom JsonElement converter registered
                // there also applies to list items.
                global::System.Text.Json.JsonSerializer.Serialize(writer, value[i], JsonElement);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Follows the same steps for List&lt;string&gt;, whose elements need no further contract
        /// lookup.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.List<string>> Create_ListString(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<string>>(options, out JsonTypeInfo<global::System.Collections.Generic.List<string>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::System.Collections.Generic.List<string>> objectInfo = new()
                {
                    ObjectCreator = () => new System.Collections.Generic.List<string>(),
                    SerializeHandler = ListStringSerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<string>, string>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// A null list is written as JSON null. Otherwise each string is written straight into the
        /// array.
        /// </summary>
        private void ListStringSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.List<string> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                // Utf8JsonWriter writes a null string as the JSON null literal, so ["a", null]
                // round-trips as a two-entry array.
                writer.WriteStringValue(value[i]);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// The serializer options as used by this context.
        /// </summary>
        protected override JsonSerializerOptions GeneratedSerializerOptions { get; } = s_defaultOptions;

        /// <summary>
        /// Initializes a new instance of the <see cref="TsmsJsonContext"/> class.
        /// </summary>
        public TsmsJsonContext(JsonSerializerOptions options) : base(options)
        {
        }

        /// <summary>
        /// Returns true with a value info that wraps the first matching runtime converter. It
        /// returns false with a null out value, which tells the caller to build its default
        /// contract.
        /// </summary>
        private static bool TryGetTypeInfoForRuntimeCustomConverter<TJsonMetadataType>(JsonSerializerOptions options, out JsonTypeInfo<TJsonMetadataType> jsonTypeInfo)
        {
            // This lookup uses the requested type exactly, so a converter for List<string> does
            // not match List<JsonElement>.
            JsonConverter converter = GetRuntimeConverterForType(typeof(TJsonMetadataType), options);
            if (converter != null)
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<TJsonMetadataType>(options, converter);
                return true;
            }

            jsonTypeInfo = null;
            return false;
        }

        private static JsonConverter GetRuntimeConverterForType(global::System.Type type, JsonSerializerOptions options)
        {
            // Converters are scanned in registration order, and the first one whose CanConvert
            // accepts the type wins. Null entries are skipped.
            for (int i = 0; i < options.Converters.Count; i++)
            {
                JsonConverter converter = options.Converters[i];
                if (converter != null && converter.CanConvert(type))
                {
                    // CanConvert was just confirmed, so the check is turned off here to avoid
                    // calling it twice.
                    return ExpandConverter(type, converter, options, validateCanConvert: false);
                }
            }

            return null;
        }

        /// <summary>
        /// Turns a converter into one usable for the type. A factory is asked to create the
        /// concrete converter; a plain converter is returned as is.
        /// </summary>
        private static JsonConverter ExpandConverter(global::System.Type type, JsonConverter converter, JsonSerializerOptions options, bool validateCanConvert = true)
        {
            // This check runs only when validateCanConvert is true, which is the default. A
            // mismatched converter then throws before any factory is asked.
            if (validateCanConvert && !converter.CanConvert(type))
            {
                throw new InvalidOperationException(string.Format("The converter '{0}' is not compatible with the type '{1}'.", converter.GetType(), type));
            }

            if (converter is JsonConverterFactory factory)
            {
                converter = factory.CreateConverter(type, options);
                // A factory must yield a concrete converter. Returning null or another factory
                // throws instead of recursing.
                if (converter is null || converter is JsonConverterFactory)
                {
                    throw new InvalidOperationException(string.Format("The converter '{0}' cannot return null or a JsonConverterFactory instance.", factory.GetType()));
                }
            }

            return converter;
        }

        /// <inheritdoc />
        public override JsonTypeInfo GetTypeInfo(global::System.Type type)
        {
            // The type is resolved through the options, not through this context directly. When
            // the options cannot resolve it, TryGetTypeInfo leaves the out value null, and that
            // null is returned.
            Options.TryGetTypeInfo(type, out JsonTypeInfo jsonTypeInfo);
            return jsonTypeInfo;
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::System.Text.Json.JsonElement> JsonElement => _JsonElement ??= (JsonTypeInfo<global::System.Text.Json.JsonElement>)Options.GetTypeInfo(typeof(global::System.Text.Json.JsonElement));
/// <summary>
/// Without a custom converter, the JsonElement contract uses the library's built-in
/// JsonElementConverter. It is reached lazily through the JsonElement property on first use.
/// </summary>
private JsonTypeInfo<global::System.Text.Json.JsonElement> Create_JsonElement(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Text.Json.JsonElement>(options, out JsonTypeInfo<global::System.Text.Json.JsonElement> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::System.Text.Json.JsonElement>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.JsonElementConverter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::System.Nullable<global::System.Text.Json.JsonElement>> NullableJsonElement => _NullableJsonElement ??= (JsonTypeInfo<global::System.Nullable<global::System.Text.Json.JsonElement>>)Options.GetTypeInfo(typeof(global::System.Nullable<global::System.Text.Json.JsonElement>));
/// <summary>
/// Without a custom converter, GetNullableConverter builds a JsonElement? converter from the
/// options. A null value is then written as JSON null, and a present one is written as its
/// JsonElement.
/// </summary>
private JsonTypeInfo<global::System.Nullable<global::System.Text.Json.JsonElement>> Create_NullableJsonElement(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Nullable<global::System.Text.Json.JsonElement>>(options, out JsonTypeInfo<global::System.Nullable<global::System.Text.Json.JsonElement>> jsonTypeInfo))
            {
                // The nullable converter is built from options rather than fixed, so it is created
                // for these specific options.
                JsonConverter<global::System.Nullable<global::System.Text.Json.JsonElement>> converter = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetNullableConverter<global::System.Text.Json.JsonElement>(options);
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::System.Nullable<global::System.Text.Json.JsonElement>>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<int> Int32 => _Int32 ??= (JsonTypeInfo<int>)Options.GetTypeInfo(typeof(int));
/// <summary>
/// Without a custom converter, int uses the built-in Int32Converter. A converter registered for int
/// would override it for every property of that type.
/// </summary>
private JsonTypeInfo<int> Create_Int32(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<int>(options, out JsonTypeInfo<int> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<int>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.Int32Converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<string> String => _String ??= (JsonTypeInfo<string>)Options.GetTypeInfo(typeof(string));
/// <summary>
/// Without a custom converter, string values use the built-in StringConverter. A matching converter
/// in options replaces it for all string members that use this contract.
/// </summary>
private JsonTypeInfo<string> Create_String(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<string>(options, out JsonTypeInfo<string> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<string>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.StringConverter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

    }
}
