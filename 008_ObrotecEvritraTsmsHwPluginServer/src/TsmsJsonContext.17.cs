/*
 * Describes how System.Text.Json reads and writes GetMetadataResponse and HardwareReturnCode, and
 * exposes a cached contract for PowerOffResponse. Create_HardwareReturnCode builds a JsonTypeInfo
 * from the caller's options. It defers property metadata to HardwareReturnCodePropInit and
 * constructor-parameter metadata to HardwareReturnCodeCtorParamInit, and registers
 * HardwareReturnCodeSerializeHandler as the direct writer. The PropInit methods map each CLR
 * property to a snake_case JSON key, a getter/setter pair, and required and nullability flags. The
 * serialize handlers write the object straight to a Utf8JsonWriter using the shared PropName_
 * constants. They hand nested values to other contracts of this context.
 */
#nullable disable annotations

using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Immutable;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Converters;
using System.Text.Json.Serialization.Metadata;
using System;
using System.Collections.Generic;
using Obrotec.Evritra.Tsms.HwPluginServer;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Obrotec.Evritra.Tsms.HwPluginServer
{
    public partial class TsmsJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
#pragma warning disable CA1502 // Avoid excessive complexity
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] GetMetadataResponsePropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The array length must equal the number of slots filled below; here those are
            // Accessories, Source and ReturnCode at indexes 0 to 2, which is also the metadata
            // order.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];

            // Metadata for the accessories list, which is declared directly on GetMetadataResponse
            // rather than on GenericResponse.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessoryMetadata>>
            {
                // AttributeProviderFactory looks up the PropertyInfo by name, binding flags and
                // exact property type, and only does so when attributes are actually asked for.
                // Converter = null leaves the converter choice to the options for
                // List<AccessoryMetadata>.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.GetMetadataResponse),
                Converter = null,
                Getter = static (obj) => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.GetMetadataResponse)obj).Accessories,
                Setter = static (obj, value) => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.GetMetadataResponse)obj).Accessories = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Accessories",
                JsonPropertyName = "accessories",
                AttributeProviderFactory = static () => typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.GetMetadataResponse).GetProperty("Accessories", global::Obrotec.Evritra.Tsms.HwPluginServer.TsmsJsonContext.InstanceMemberBindingFlags, null, typeof(global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessoryMetadata>), global::System.Array.Empty<global::System.Type>(), null),
            };

            // CreatePropertyInfo binds the values above to the given options; the flags set
            // afterwards refine that result.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessoryMetadata>>(options, info0);
            // Both accessors are marked non-nullable. The serializer enforces this on read and
            // write only when the options respect nullable annotations.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            // Source and ReturnCode are declared on GenericResponse, so their getters and setters
            // cast to that type; they still run on a GetMetadataResponse instance.
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.GenericResponse),
                Converter = null,
                Getter = static (obj) => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.GenericResponse)obj).Source,
                Setter = static (obj, value) => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.GenericResponse)obj).Source = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Source",
                JsonPropertyName = "source",
                AttributeProviderFactory = static () => typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.GenericResponse).GetProperty("Source", global::Obrotec.Evritra.Tsms.HwPluginServer.TsmsJsonContext.InstanceMemberBindingFlags, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };

            // Source becomes "source" in JSON.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            // Deserializing a GetMetadataResponse whose JSON lacks "source" throws a JsonException
            // instead of leaving Source unset.
            properties[1].IsRequired = true;
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            // ReturnCode is a nullable value here, so a missing or null "return_code" simply
            // leaves it null.
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.ReturnCode?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.GenericResponse),
                Converter = null,
                Getter = static (obj) => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.GenericResponse)obj).ReturnCode,
                Setter = static (obj, value) => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.GenericResponse)obj).ReturnCode = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "ReturnCode",
                JsonPropertyName = "return_code",
                AttributeProviderFactory = static () => typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.GenericResponse).GetProperty("ReturnCode", global::Obrotec.Evritra.Tsms.HwPluginServer.TsmsJsonContext.InstanceMemberBindingFlags, null, typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.ReturnCode?), global::System.Array.Empty<global::System.Type>(), null),
            };

            // No required or nullability flags are set, so null is an accepted value for this
            // property in either direction.
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.ReturnCode?>(options, info2);

            return properties;
        }
#pragma warning restore CA1502

        /// <summary>
        /// Fast-path writer that emits the object without consulting the property metadata, in the
        /// fixed key order accessories, source, return_code.
        /// </summary>
        private void GetMetadataResponseSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.GetMetadataResponse? value)
        {
            // A null response becomes the JSON literal null rather than an empty object.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            // The pattern test both checks for null and gives a typed local, so a null list drops
            // the "accessories" key entirely instead of writing null.
            var nullable_value0 = value.Accessories;
            if (nullable_value0 is global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessoryMetadata> value0)
            {
                writer.WritePropertyName(PropName_accessories);
                // Each list element is written by the list handler, keeping the whole response on
                // the fast path.
                ListAccessoryMetadataSerializeHandler(writer, value0);
            }

            var value1 = value.Source;
            // A null Source is skipped, so the output can lack "source" even though reading
            // requires it.
            if (value1 != null)
            {
                writer.WriteString(PropName_source, value1);
            }

            var nullable_value2 = value.ReturnCode;
            // Only a ReturnCode that has a value is written; for example, ReturnCode = null yields
            // an object with no "return_code" key.
            if (nullable_value2 is global::Obrotec.Evritra.Tsms.HwPluginServer.Api.ReturnCode value2)
            {
                writer.WritePropertyName(PropName_return_code);
                // The unwrapped value converts back to the nullable type to match the
                // NullableReturnCode contract, which decides its JSON form.
                global::System.Text.Json.JsonSerializer.Serialize(writer, value2, NullableReturnCode);
            }

            // The object is closed only after all three optional members, so a response with all
            // of them null still writes {}.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] GetMetadataResponseCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                // Source is not a real constructor argument: IsMemberInitializer means it is set
                // in an object initializer after construction, taken from slot 0 of the argument
                // array.
                Name = "Source",
                ParameterType = typeof(string),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };

        /// <summary>
        /// Builds the HardwareReturnCode contract on demand for the given options.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels.HardwareReturnCode> Create_HardwareReturnCode(global::System.Text.Json.JsonSerializerOptions options)
        {
            // If the options carry a converter for HardwareReturnCode, that converter's type info
            // is used and the object metadata below is never built.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels.HardwareReturnCode>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels.HardwareReturnCode> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels.HardwareReturnCode>
                {
                    // ObjectCreator is null, so deserialization always goes through the
                    // parameterized creator. That creator calls the parameterless constructor and
                    // sets HardwareId from args[0], the slot declared in
                    // HardwareReturnCodeCtorParamInit.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static (args) => new global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels.HardwareReturnCode() { HardwareId = (string)args[0] },
                    PropertyMetadataInitializer = _ => HardwareReturnCodePropInit(options),
                    ConstructorParameterMetadataInitializer = HardwareReturnCodeCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels.HardwareReturnCode).GetConstructor(global::Obrotec.Evritra.Tsms.HwPluginServer.TsmsJsonContext.InstanceMemberBindingFlags, binder: null, global::System.Type.EmptyTypes, modifiers: null),
                    SerializeHandler = HardwareReturnCodeSerializeHandler,
                };

                // CreateObjectInfo combines the creator, metadata initializers and serialize
                // handler into a single JsonTypeInfo tied to options.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels.HardwareReturnCode>(options, objectInfo);
                // Default number handling means numeric members follow the options' own
                // NumberHandling setting.
                jsonTypeInfo.NumberHandling = default;
            }

            // Set on both branches, so even a converter-backed type info reports this context as
            // the resolver that produced it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
#pragma warning disable CA1502 // Avoid excessive complexity
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] HardwareReturnCodePropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // Two slots, HardwareId at 0 and ReturnCode at 1; the length must match the entries
            // filled.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                // The setter unboxes in place with Unsafe.Unbox, which means HardwareReturnCode is
                // a value type. A plain cast would assign to a copy and the boxed instance the
                // deserializer holds would never change.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels.HardwareReturnCode),
                Converter = null,
                Getter = static (obj) => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels.HardwareReturnCode)obj).HardwareId,
                Setter = static (obj, value) => global::System.Runtime.CompilerServices.Unsafe.Unbox<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels.HardwareReturnCode>(obj).HardwareId = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "HardwareId",
                JsonPropertyName = "hardware_id",
                AttributeProviderFactory = static () => typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels.HardwareReturnCode).GetProperty("HardwareId", global::Obrotec.Evritra.Tsms.HwPluginServer.TsmsJsonContext.InstanceMemberBindingFlags, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            // A JSON object without "hardware_id" fails deserialization.
            properties[0].IsRequired = true;
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            // Unlike GetMetadataResponse, ReturnCode here is non-nullable, so it always has a
            // value to write.
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.ReturnCode>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels.HardwareReturnCode),
                Converter = null,
                Getter = static (obj) => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels.HardwareReturnCode)obj).ReturnCode,
                Setter = static (obj, value) => global::System.Runtime.CompilerServices.Unsafe.Unbox<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels.HardwareReturnCode>(obj).ReturnCode = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "ReturnCode",
                JsonPropertyName = "return_code",
                AttributeProviderFactory = static () => typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels.HardwareReturnCode).GetProperty("ReturnCode", global::Obrotec.Evritra.Tsms.HwPluginServer.TsmsJsonContext.InstanceMemberBindingFlags, null, typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.ReturnCode), global::System.Array.Empty<global::System.Type>(), null),
            };

            // Without required or nullability flags, a missing "return_code" leaves the field at
            // its default on read.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.ReturnCode>(options, info1);

            return properties;
        }
#pragma warning restore CA1502
        /// <summary>
        /// There is no null check because HardwareReturnCode is a value type and cannot be null.
        /// </summary>
        private void HardwareReturnCodeSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels.HardwareReturnCode value)
        {
            writer.WriteStartObject();

            // A null HardwareId omits "hardware_id" from the output.
            var value0 = value.HardwareId;
            if (value0 != null)
            {
                writer.WriteString(PropName_hardware_id, value0);
            }

            // "return_code" is always written, even when it holds the type's default value.
            writer.WritePropertyName(PropName_return_code);
            // The value is delegated to the ReturnCode contract, so its JSON shape comes from that
            // contract's converter.
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.ReturnCode, ReturnCode);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] HardwareReturnCodeCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                // The JSON value for HardwareId lands in slot 0, which the creator in
                // Create_HardwareReturnCode casts to string and assigns through an object
                // initializer.
                Name = "HardwareId",
                ParameterType = typeof(string),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };

        /// <summary>
        /// Gets the <see cref="global::System.Text.Json.Serialization.Metadata.JsonTypeInfo`1"/> that represents the model found in the source code.
        /// </summary>
        /// <remarks>
        /// Using this <see cref="global::System.Text.Json.Serialization.Metadata.JsonTypeInfo`1"/> might be faster than using <see cref="global::System.Text.Json.JsonSerializer"/>
        /// because the context pre-computes some JSON serialization logic at compile time.
        /// </remarks>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels.PowerOffResponse> PowerOffResponse => _PowerOffResponse ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels.PowerOffResponse>)Options.GetTypeInfo(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Power.JsonModels.PowerOffResponse));
    }
}
