/*
 * Supplies System.Text.Json metadata and fast-path writers for GetStatusResponse and HwPluginEvent
 * inside the TsmsJsonContext resolver, with CS8618 suppressed for the whole file. Each type has
 * three parts. A property initializer builds JsonPropertyInfo entries with static getters and
 * setters, wire names and required or nullability flags. A serialize handler writes an instance
 * straight to a Utf8JsonWriter and leaves out null members. A constructor-parameter initializer
 * describes the member that deserialization passes through an initializer. Create_HwPluginEvent
 * combines these pieces into one JsonTypeInfo unless the options already supply a custom
 * converter.
 */
#pragma warning disable CS8618

namespace Obrotec.Evritra.Tsms.HwPluginServer
{
    public partial class TsmsJsonContext : System.Text.Json.Serialization.JsonSerializerContext, System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Returns metadata for the three members of GetStatusResponse. Source and ReturnCode are
        /// declared on GenericResponse, so their accessors cast the instance to that type rather
        /// than to GetStatusResponse.
        /// </summary>
        private static System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] GetStatusResponsePropInit(System.Text.Json.JsonSerializerOptions options)
        {
            // The size must equal the number of entries filled below; adding a member means
            // growing this array and adding another index.
            var properties = new System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];
            System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Status.JsonModels.AccessoryStatus>> info0 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Status.JsonModels.AccessoryStatus>>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Status.JsonModels.GetStatusResponse),
                Converter = null,
                Getter = static obj => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Status.JsonModels.GetStatusResponse)obj).Accessories,
                Setter = static (obj, value) => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Status.JsonModels.GetStatusResponse)obj).Accessories = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Accessories",
                JsonPropertyName = "accessories",
                AttributeProviderFactory = static () => typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Status.JsonModels.GetStatusResponse).GetProperty("Accessories", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Status.JsonModels.AccessoryStatus>), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Status.JsonModels.AccessoryStatus>>(options, info0);
            // Marks Accessories as non-nullable on both read and write; System.Text.Json enforces
            // these flags only when the options enable RespectNullableAnnotations.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String> info1 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.GenericResponse),
                Converter = null,
                Getter = static obj => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.GenericResponse)obj).Source,
                Setter = static (obj, value) => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.GenericResponse)obj).Source = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Source",
                JsonPropertyName = "source",
                AttributeProviderFactory = static () => typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.GenericResponse).GetProperty("Source", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info1);
            // Because Source is required, deserializing a payload without a "source" key fails
            // with a JsonException rather than leaving the property unset.
            properties[1].IsRequired = true;
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;
            System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Obrotec.Evritra.Tsms.HwPluginServer.ReturnCode?> info2 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Obrotec.Evritra.Tsms.HwPluginServer.ReturnCode?>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.GenericResponse),
                Converter = null,
                Getter = static obj => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.GenericResponse)obj).ReturnCode,
                Setter = static (obj, value) => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.GenericResponse)obj).ReturnCode = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ReturnCode",
                JsonPropertyName = "return_code",
                AttributeProviderFactory = static () => typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.GenericResponse).GetProperty("ReturnCode", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.ReturnCode?), global::System.Array.Empty<global::System.Type>(), null),
            };
            // ReturnCode gets no required or nullability flags; it is a nullable value type, so a
            // missing "return_code" simply leaves it null.
            properties[2] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Obrotec.Evritra.Tsms.HwPluginServer.ReturnCode?>(options, info2);
            return properties;
        }

        /// <summary>
        /// Writes members in the order Accessories, Source, ReturnCode and leaves out any that are
        /// null instead of writing JSON null. For example, an empty Accessories list, Source "x"
        /// and a null ReturnCode produce {"accessories":[],"source":"x"}.
        /// </summary>
        private void GetStatusResponseSerializeHandler(System.Text.Json.Utf8JsonWriter writer, global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Status.JsonModels.GetStatusResponse value)
        {
            if (value is null)
            {
                // A null instance is written as a bare JSON null, not as an empty object.
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            {
                // The value is read once into a local, so the null check and the write both use
                // the same value.
                var __value_Accessories = value.Accessories;
                if (__value_Accessories is not null)
                {
                    writer.WritePropertyName(PropName_accessories);
                    // Hands the list to the list handler, which writes the array and each
                    // AccessoryStatus element.
                    ListAccessoryStatusSerializeHandler(writer, __value_Accessories);
                }
                var __value_Source = value.Source;
                if (__value_Source is not null)
                {
                    // Source is a string, so it is written in one call that emits both the key and
                    // the escaped value.
                    writer.WriteString(PropName_source, __value_Source);
                }
                var __value_ReturnCode = value.ReturnCode;
                // HasValue stands in for the null check used on the reference-type members above.
                if (__value_ReturnCode.HasValue)
                {
                    writer.WritePropertyName(PropName_return_code);
                    // ReturnCode is written through JsonSerializer with the NullableReturnCode
                    // type info rather than as a raw number. Any converter configured for that
                    // enum therefore decides its JSON form.
                    global::System.Text.Json.JsonSerializer.Serialize(writer, __value_ReturnCode, NullableReturnCode);
                }
            }
            writer.WriteEndObject();
        }

        /// <summary>
        /// Describes Source as parameter 0 for object creation. IsMemberInitializer means the value
        /// is assigned through an object initializer, not passed to a real constructor, so it is
        /// collected from the JSON before the instance exists.
        /// </summary>
        private static System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] GetStatusResponseCtorParamInit() => new System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Source",
                ParameterType = typeof(global::System.String),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };

        /// <summary>
        /// Builds the JsonTypeInfo for HwPluginEvent from the creator, property initializer,
        /// constructor-parameter initializer and serialize handler in this class.
        /// </summary>
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginEvent> Create_HwPluginEvent(System.Text.Json.JsonSerializerOptions options)
        {
            // If the options carry a custom converter for HwPluginEvent, that converter's type
            // info is used and none of the object metadata below is built.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginEvent>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginEvent> jsonTypeInfo))
            {
                System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginEvent> objectInfo = new System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginEvent>()
                {
                    // With ObjectCreator null, deserialization always goes through the
                    // parameterized creator. "name" is buffered into args[0], the object is built
                    // with Name set, and Parameters is then assigned through its setter.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginEvent() { Name = (global::System.String)args[0] },
                    PropertyMetadataInitializer = _ => HwPluginEventPropInit(options),
                    ConstructorParameterMetadataInitializer = HwPluginEventCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginEvent).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = HwPluginEventSerializeHandler,
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // A null setting leaves number handling for this type to the options.
                jsonTypeInfo.NumberHandling = null;
            }
            // Runs on both the converter path and the metadata path, so the result is always tied
            // to this resolver.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Returns metadata for the two members of HwPluginEvent, in the order Name, Parameters.
        /// </summary>
        private static System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] HwPluginEventPropInit(System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];
            System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String> info0 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginEvent),
                Converter = null,
                Getter = static obj => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginEvent)obj).Name,
                Setter = static (obj, value) => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginEvent)obj).Name = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = "name",
                AttributeProviderFactory = static () => typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginEvent).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info0);
            // Name is required, so an event object without a "name" key is rejected during
            // deserialization.
            properties[0].IsRequired = true;
            // Name is also marked non-nullable on read and write, which is enforced only when the
            // options enable RespectNullableAnnotations.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginParameter>> info1 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginParameter>>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginEvent),
                Converter = null,
                Getter = static obj => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginEvent)obj).Parameters,
                Setter = static (obj, value) => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginEvent)obj).Parameters = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Parameters",
                JsonPropertyName = "parameters",
                AttributeProviderFactory = static () => typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginEvent).GetProperty("Parameters", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginParameter>), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Parameters has no required or nullability flags, so it may be missing or null in the
            // JSON.
            properties[1] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginParameter>>(options, info1);
            return properties;
        }

        /// <summary>
        /// Follows the same pattern as the GetStatusResponse handler: a null instance becomes JSON
        /// null, and null Name or Parameters members are left out.
        /// </summary>
        private void HwPluginEventSerializeHandler(System.Text.Json.Utf8JsonWriter writer, global::Obrotec.Evritra.Tsms.HwPluginServer.Manifest.HwPluginEvent value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            {
                var __value_Name = value.Name;
                if (__value_Name is not null)
                {
                    writer.WriteString(PropName_name, __value_Name);
                }
                var __value_Parameters = value.Parameters;
                if (__value_Parameters is not null)
                {
                    writer.WritePropertyName(PropName_parameters);
                    // The list handler writes the array and each HwPluginParameter element.
                    ListHwPluginParameterSerializeHandler(writer, __value_Parameters);
                }
            }
            writer.WriteEndObject();
        }

        /// <summary>
        /// Position 0 must match the args[0] index read by the parameterized creator in
        /// Create_HwPluginEvent; if they differ, Name would be taken from the wrong slot.
        /// </summary>
        private static System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] HwPluginEventCtorParamInit() => new System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Name",
                ParameterType = typeof(global::System.String),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };
    }
}
