/*
 * Builds System.Text.Json source-generated metadata for ConnectedDevice, its ConnectedDeviceStatus
 * enum and ExecuteFunctionParam, as one slice of the partial TsmsJsonContext resolver. Each
 * Create_ method first lets TryGetTypeInfoForRuntimeCustomConverter use a converter registered on
 * the options at runtime, and builds metadata from the static tables here only when none applies.
 * For the object types, a property initializer and a constructor-parameter initializer are paired,
 * so deserialization collects values into an args array before building the object through an
 * object initializer. Every returned type info is stamped with this context as its originating
 * resolver.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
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

namespace Obrotec.Evritra.Tsms.HwPluginServer
{
        public partial class TsmsJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
        {
                /// <summary>
                /// Returns the contract for ConnectedDevice: three required properties (name,
                /// serial, status), with the status written as enum text.
                /// </summary>
                private JsonTypeInfo<ConnectedDevice> Create_ConnectedDevice(JsonSerializerOptions options)
                {
                        // If the options supply a converter for ConnectedDevice at runtime, that
                        // converter's type info is used and all of the metadata below is skipped.
                        if (!TryGetTypeInfoForRuntimeCustomConverter<ConnectedDevice>(options, out JsonTypeInfo<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ConnectedDevice> jsonTypeInfo))
                        {
                                JsonObjectInfoValues<ConnectedDevice> objectInfo = new JsonObjectInfoValues<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ConnectedDevice>
                                {
                                        // With no parameterless creator, deserialization builds
                                        // the object through the parameterized creator after all
                                        // values are read. Values arrive by Position: JSON
                                        // {"name":"A","serial":"7","status":...} gives
                                        // args[0]="A", args[1]="7" and args[2]=the status. These
                                        // indices must stay in step with
                                        // ConnectedDeviceCtorParamInit, or values are cast to the
                                        // wrong members.
                                        ObjectCreator = null,
                                        ObjectWithParameterizedConstructorCreator = static args => new global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ConnectedDevice() { Name = (string)args[0], Serial = (string)args[1], Status = (ConnectedDeviceStatus)args[2] },
                                        PropertyMetadataInitializer = _ => ConnectedDevicePropInit(options),
                                        ConstructorParameterMetadataInitializer = ConnectedDeviceCtorParamInit,
                                        ConstructorAttributeProviderFactory = static () => (global::System.Reflection.ICustomAttributeProvider)typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ConnectedDevice).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                                        SerializeHandler = null
                                };
                                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<ConnectedDevice>(options, objectInfo);
                                // A null NumberHandling means this type adds no number-handling
                                // override and follows the options.
                                jsonTypeInfo.NumberHandling = null;
                        }
                        // This is set on both branches, so even a type info backed by a runtime
                        // converter reports this context as its source.
                        jsonTypeInfo.OriginatingResolver = this;
                        return jsonTypeInfo;
                }
                /// <summary>
                /// Builds the three property descriptors. The array order here sets the property
                /// order used when writing JSON.
                /// </summary>
                private static JsonPropertyInfo[] ConnectedDevicePropInit(JsonSerializerOptions options)
                {
                        JsonPropertyInfo[] properties = new JsonPropertyInfo[3];
                        JsonPropertyInfoValues<string> info0 = new JsonPropertyInfoValues<global::System.String>
                        {
                                IsProperty = true,
                                IsPublic = true,
                                IsVirtual = false,
                                DeclaringType = typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ConnectedDevice),
                                Converter = null,
                                Getter = static obj => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ConnectedDevice)obj).Name,
                                Setter = static (obj, value) => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ConnectedDevice)obj).Name = value,
                                IgnoreCondition = null,
                                HasJsonInclude = false,
                                IsExtensionData = false,
                                NumberHandling = null,
                                PropertyName = "Name",
                                JsonPropertyName = "name",
                                AttributeProviderFactory = static () => typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ConnectedDevice).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null)
                        };
                        properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info0);
                        // As a required property, a payload with no "name" key makes
                        // deserialization throw a JsonException. The two nullability flags declare
                        // the string as non-null for get and set; they are only enforced when the
                        // options respect nullable annotations.
                        properties[0].IsRequired = true;
                        properties[0].IsGetNullable = false;
                        properties[0].IsSetNullable = false;
                        JsonPropertyInfoValues<string> info1 = new JsonPropertyInfoValues<global::System.String>
                        {
                                IsProperty = true,
                                IsPublic = true,
                                IsVirtual = false,
                                DeclaringType = typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ConnectedDevice),
                                Converter = null,
                                Getter = static obj => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ConnectedDevice)obj).Serial,
                                Setter = static (obj, value) => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ConnectedDevice)obj).Serial = value,
                                IgnoreCondition = null,
                                HasJsonInclude = false,
                                IsExtensionData = false,
                                NumberHandling = null,
                                PropertyName = "Serial",
                                JsonPropertyName = "serial",
                                AttributeProviderFactory = static () => typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ConnectedDevice).GetProperty("Serial", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null)
                        };
                        properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info1);
                        // Serial gets the same required, non-nullable treatment as Name, so a
                        // missing "serial" also fails deserialization.
                        properties[1].IsRequired = true;
                        properties[1].IsGetNullable = false;
                        properties[1].IsSetNullable = false;
                        JsonPropertyInfoValues<ConnectedDeviceStatus> info2 = new JsonPropertyInfoValues<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ConnectedDeviceStatus>
                        {
                                IsProperty = true,
                                IsPublic = true,
                                IsVirtual = false,
                                DeclaringType = typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ConnectedDevice),
                                Converter = (global::System.Text.Json.Serialization.JsonConverter<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ConnectedDeviceStatus>)ExpandConverter(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ConnectedDeviceStatus), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ConnectedDeviceStatus>(), options, true),
                                Getter = static obj => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ConnectedDevice)obj).Status,
                                Setter = static (obj, value) => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ConnectedDevice)obj).Status = value,
                                IgnoreCondition = null,
                                HasJsonInclude = false,
                                IsExtensionData = false,
                                NumberHandling = null,
                                PropertyName = "Status",
                                JsonPropertyName = "status",
                                AttributeProviderFactory = static () => typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ConnectedDevice).GetProperty("Status", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ConnectedDeviceStatus), global::System.Array.Empty<global::System.Type>(), null)
                        };
                        properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ConnectedDeviceStatus>(options, info2);
                        // Status is required as well, but it gets no nullability flags because the
                        // enum is a value type and cannot hold null.
                        properties[2].IsRequired = true;
                        return properties;
                }
                /// <summary>
                /// These entries describe the creator's arguments for ConnectedDevice. Each
                /// Position is the index the creator lambda reads from args. IsMemberInitializer
                /// marks them as object-initializer members rather than real constructor
                /// parameters, which is why the constructor lookup above takes no parameters.
                /// </summary>
                private static JsonParameterInfoValues[] ConnectedDeviceCtorParamInit() => new JsonParameterInfoValues[]
                {
                        new JsonParameterInfoValues
                        {
                                Name = "Name",
                                ParameterType = typeof(global::System.String),
                                Position = 0,
                                IsNullable = false,
                                IsMemberInitializer = true
                        },
                        new JsonParameterInfoValues
                        {
                                Name = "Serial",
                                ParameterType = typeof(global::System.String),
                                Position = 1,
                                IsNullable = false,
                                IsMemberInitializer = true
                        },
                        new JsonParameterInfoValues
                        {
                                Name = "Status",
                                ParameterType = typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ConnectedDeviceStatus),
                                Position = 2,
                                IsNullable = false,
                                IsMemberInitializer = true
                        }
                };
                /// <summary>
                /// Returns the contract for ConnectedDeviceStatus when it is serialized on its own,
                /// for example as a root value or a collection element. Inside ConnectedDevice, the
                /// Status property uses its own string-enum converter instead.
                /// </summary>
                private JsonTypeInfo<ConnectedDeviceStatus> Create_ConnectedDeviceStatus(JsonSerializerOptions options)
                {
                        if (!TryGetTypeInfoForRuntimeCustomConverter<ConnectedDeviceStatus>(options, out JsonTypeInfo<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ConnectedDeviceStatus> jsonTypeInfo))
                        {
                                // A plain value contract: the enum converter that
                                // JsonMetadataServices.GetEnumConverter produces for these options
                                // does all the reading and writing, with no property metadata.
                                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ConnectedDeviceStatus>(options, (global::System.Text.Json.Serialization.JsonConverter)global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetEnumConverter<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ConnectedDeviceStatus>(options));
                        }
                        jsonTypeInfo.OriginatingResolver = this;
                        return jsonTypeInfo;
                }
                /// <summary>
                /// Caches the type info in a field on first access. Options.GetTypeInfo resolves it
                /// through the options' resolver chain, and the cast assumes that resolver returns
                /// the ExecuteFunctionParam contract. Because ??= is not atomic, two threads may
                /// both resolve it, and whichever assigns last is kept.
                /// </summary>
                public JsonTypeInfo<ExecuteFunctionParam> ExecuteFunctionParam => _ExecuteFunctionParam ??= (JsonTypeInfo<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ExecuteFunctionParam>)Options.GetTypeInfo(typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ExecuteFunctionParam));
                /// <summary>
                /// Returns the contract for ExecuteFunctionParam, whose only deserialized member is
                /// Params.
                /// </summary>
                private JsonTypeInfo<ExecuteFunctionParam> Create_ExecuteFunctionParam(JsonSerializerOptions options)
                {
                        // A runtime converter for ExecuteFunctionParam on the options takes
                        // priority, exactly as it does for ConnectedDevice.
                        if (!TryGetTypeInfoForRuntimeCustomConverter<ExecuteFunctionParam>(options, out JsonTypeInfo<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ExecuteFunctionParam> jsonTypeInfo))
                        {
                                JsonObjectInfoValues<ExecuteFunctionParam> objectInfo = new JsonObjectInfoValues<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ExecuteFunctionParam>
                                {
                                        ObjectCreator = null,
                                        ObjectWithParameterizedConstructorCreator = static args => new global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ExecuteFunctionParam() { Params = (global::System.Text.Json.JsonElement)args[0] },
                                        PropertyMetadataInitializer = _ => ExecuteFunctionParamPropInit(options),
                                        ConstructorParameterMetadataInitializer = ExecuteFunctionParamCtorParamInit,
                                        ConstructorAttributeProviderFactory = static () => (global::System.Reflection.ICustomAttributeProvider)typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Functions.JsonModels.ExecuteFunctionParam).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                                        SerializeHandler = ExecuteFunctionParamSerializeHandler
                                };
                                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<ExecuteFunctionParam>(options, objectInfo);
                                // A null NumberHandling leaves number handling to the options.
                                jsonTypeInfo.NumberHandling = null;
                        }
                        // The resolver stamp is set after both branches, which matches the other
                        // factories in this file.
                        jsonTypeInfo.OriginatingResolver = this;
                        return jsonTypeInfo;
                }
        }
}
