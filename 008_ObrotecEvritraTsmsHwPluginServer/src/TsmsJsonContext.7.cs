/*
 * Builds System.Text.Json metadata for the GetErrorResponse and AccessoryEvent models. For each
 * model it builds three things: property descriptors that supply accessors, JSON names and
 * required or nullability flags; constructor-parameter descriptors for required members; and
 * writer handlers that emit JSON directly to a Utf8JsonWriter. Create_AccessoryEvent connects
 * these pieces. It passes the property and parameter initializers into JsonObjectInfoValues, so
 * the metadata is built lazily, and it registers the handler used for writing. Reading goes
 * through the metadata, where required members are collected as arguments and applied by an object
 * initializer. Writing goes through the handlers, which skip null members to match
 * WhenWritingNull.
 */
namespace Obrotec.Evritra.Tsms.HwPluginServer;
using Events = Api.Events;
using Functions = Api.Functions;
using Accessories = Api.Accessories;
using Metadata = Api.Metadata;
using Status = Api.Status;
using Error = Api.Error;
using Bulk = Api.Bulk;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

/// <summary>
/// Source-generated JSON serialization context for the Tsms Hardware Plugin Server API.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode("System.Text.Json.SourceGeneration", "10.0.14.42308")]
[JsonSourceGenerationOptions(DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, WriteIndented = false, UseStringEnumConverter = false)]
// Api.Events.JsonModels types
[JsonSerializable(typeof(Events.JsonModels.AccessoryEvent))]
[JsonSerializable(typeof(Events.JsonModels.EventNames))]
[JsonSerializable(typeof(Events.JsonModels.GetEventsResponse))]
[JsonSerializable(typeof(Events.JsonModels.ListenToEventResponse))]
[JsonSerializable(typeof(Events.JsonModels.StopListenToEventResponse))]
[JsonSerializable(typeof(List<Events.JsonModels.AccessoryEvent>))]
// Api.Functions.JsonModels types
[JsonSerializable(typeof(Functions.JsonModels.AccessoryFunction))]
[JsonSerializable(typeof(Functions.JsonModels.AccessoryFunctionResponse))]
[JsonSerializable(typeof(Functions.JsonModels.ConnectedDevice))]
[JsonSerializable(typeof(Functions.JsonModels.ExecuteFunctionParam))]
[JsonSerializable(typeof(Functions.JsonModels.ExecuteFunctionResponse))]
[JsonSerializable(typeof(Functions.JsonModels.GetFunctionsResponse))]
[JsonSerializable(typeof(Functions.JsonModels.SetFunctionResponse))]
[JsonSerializable(typeof(List<Functions.JsonModels.AccessoryFunction>))]
[JsonSerializable(typeof(List<Functions.JsonModels.AccessoryFunctionResponse>))]
[JsonSerializable(typeof(List<Functions.JsonModels.ConnectedDevice>))]
// Api.Accessories.JsonModels types
[JsonSerializable(typeof(Accessories.JsonModels.AccessoryInfo))]
[JsonSerializable(typeof(Accessories.JsonModels.GetAccessoriesResponse))]
[JsonSerializable(typeof(List<Accessories.JsonModels.AccessoryInfo>))]
// Api.Metadata.JsonModels types
[JsonSerializable(typeof(Metadata.JsonModels.AccessoryMetadata))]
[JsonSerializable(typeof(Metadata.JsonModels.AccessorySetting))]
[JsonSerializable(typeof(Metadata.JsonModels.AccessorySettingParam))]
[JsonSerializable(typeof(Metadata.JsonModels.AccessorySettingParamLimits))]
[JsonSerializable(typeof(Metadata.JsonModels.GetMetadataResponse))]
[JsonSerializable(typeof(List<Metadata.JsonModels.AccessoryMetadata>))]
[JsonSerializable(typeof(List<Metadata.JsonModels.AccessorySetting>))]
[JsonSerializable(typeof(List<Metadata.JsonModels.AccessorySettingParam>))]
// Api.Status.JsonModels types
[JsonSerializable(typeof(Status.JsonModels.AccessoryStatus))]
[JsonSerializable(typeof(Status.JsonModels.GetStatusResponse))]
[JsonSerializable(typeof(List<Status.JsonModels.AccessoryStatus>))]
// Api.Bulk.JsonModels types
[JsonSerializable(typeof(Bulk.JsonModels.BulkUpdateResponse))]
[JsonSerializable(typeof(Bulk.JsonModels.BulkUpdateSetting))]
[JsonSerializable(typeof(Bulk.JsonModels.BulkUpdateSettings))]
[JsonSerializable(typeof(Bulk.JsonModels.BulkUpdateSettingParam))]
[JsonSerializable(typeof(Bulk.JsonModels.UpdateMode))]
[JsonSerializable(typeof(List<Bulk.JsonModels.BulkUpdateSetting>))]
[JsonSerializable(typeof(List<Bulk.JsonModels.BulkUpdateSettingParam>))]
// Top-level Api types
[JsonSerializable(typeof(Api.GenericResponse))]
[JsonSerializable(typeof(Api.HardwareId))]
[JsonSerializable(typeof(List<Api.HardwareId>))]
// Api.Error.JsonModels types
[JsonSerializable(typeof(Error.JsonModels.ErrorInfo))]
[JsonSerializable(typeof(Error.JsonModels.GetErrorResponse))]
[JsonSerializable(typeof(List<Error.JsonModels.ErrorInfo>))]
// Api.Power.JsonModels types
[JsonSerializable(typeof(Api.Power.JsonModels.HardwareReturnCode))]
[JsonSerializable(typeof(Api.Power.JsonModels.PowerOffResponse))]
[JsonSerializable(typeof(Api.Power.JsonModels.PowerOnResponse))]
[JsonSerializable(typeof(List<Api.Power.JsonModels.HardwareReturnCode>))]
// Api.Reset.JsonModels types
[JsonSerializable(typeof(Api.Reset.JsonModels.ResetResponse))]
// Manifest types
[JsonSerializable(typeof(Manifest.HwPluginManifest))]
[JsonSerializable(typeof(Manifest.HwPluginFunction))]
[JsonSerializable(typeof(Manifest.HwPluginEvent))]
[JsonSerializable(typeof(Manifest.HwPluginFunctionRequirements))]
[JsonSerializable(typeof(Manifest.HwPluginParameter))]
[JsonSerializable(typeof(Manifest.HwPluginRequiredParamCondition))]
[JsonSerializable(typeof(Manifest.HwPluginFunctionResponse))]
[JsonSerializable(typeof(Manifest.HwPluginFunctionErrorInfo))]
[JsonSerializable(typeof(List<Manifest.HwPluginFunction>))]
[JsonSerializable(typeof(List<Manifest.HwPluginEvent>))]
[JsonSerializable(typeof(List<Manifest.HwPluginParameter>))]
[JsonSerializable(typeof(List<Manifest.HwPluginRequiredParamCondition>))]
[JsonSerializable(typeof(List<Manifest.HwPluginFunctionErrorInfo>))]
// Primitive types
[JsonSerializable(typeof(int))]
[JsonSerializable(typeof(double))]
[JsonSerializable(typeof(bool))]
[JsonSerializable(typeof(string))]
[JsonSerializable(typeof(Dictionary<string, double>))]
public partial class TsmsJsonContext : JsonSerializerContext
{
    // Returns descriptors for the three JSON members of GetErrorResponse: errors, source and
    // return_code. Errors is declared on GetErrorResponse itself, while Source and ReturnCode are
    // described with GenericResponse as their declaring type. The array order here is the order in
    // which the serializer sees the members when it uses this metadata.
    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] GetErrorResponsePropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        // The size must equal the number of descriptors filled in below. With 3 slots, indices 0,
        // 1 and 2 are each assigned exactly once.
        var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];

        // Descriptor for the Errors list. Getter and Setter are static lambdas that cast the boxed
        // object, so no reflection is used on reads or writes. JsonPropertyName gives the wire
        // name errors, while PropertyName keeps the C# name.
        var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels.ErrorInfo>?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels.GetErrorResponse),
            Converter = null,
            Getter = static obj => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels.GetErrorResponse)obj).Errors,
            Setter = static (obj, value) => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels.GetErrorResponse)obj).Errors = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Errors",
            JsonPropertyName = "errors",
            AttributeProviderFactory = static () => typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels.GetErrorResponse).GetProperty("Errors", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly, binder: null, typeof(global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels.ErrorInfo>), global::System.Array.Empty<global::System.Type>(), null),
        };
        // CreatePropertyInfo binds the descriptor to these options, so every serializer call that
        // uses the same options shares this metadata.
        properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels.ErrorInfo>?>(options, info0);
        // These flags tell the serializer to treat the member as non-nullable when options enforce
        // nullable annotations. In that mode, a JSON null for errors is rejected rather than
        // assigned.
        properties[0].IsGetNullable = false;
        properties[0].IsSetNullable = false;

        // Source is looked up on GenericResponse because AttributeProviderFactory uses
        // DeclaredOnly binding, which only finds a property on the type that declares it.
        var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.GenericResponse),
            Converter = null,
            Getter = static obj => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.GenericResponse)obj).Source,
            Setter = static (obj, value) => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.GenericResponse)obj).Source = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Source",
            JsonPropertyName = "source",
            AttributeProviderFactory = static () => typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.GenericResponse).GetProperty("Source", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
        };
        // Source is the second member written and read, under the JSON name source.
        properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
        // Marks the member required, so deserialization throws a JsonException when the incoming
        // object has no source property. This matches the constructor-parameter entry in
        // GetErrorResponseCtorParamInit.
        properties[1].IsRequired = true;
        properties[1].IsGetNullable = false;
        properties[1].IsSetNullable = false;

        // ReturnCode is a Nullable value type with the wire name return_code. Its descriptor sets
        // no required or nullability flags, so a missing property or a JSON null leaves it null.
        var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.ReturnCode?>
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
            AttributeProviderFactory = static () => typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.GenericResponse).GetProperty("ReturnCode", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly, binder: null, typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.ReturnCode?), global::System.Array.Empty<global::System.Type>(), null),
        };
        // The finished array holds errors, source and return_code at indices 0 to 2.
        properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.ReturnCode?>(options, info2);
        return properties;
    }

    // Writes a GetErrorResponse object without using the descriptors above, appending its members
    // to the writer in the order errors, source, return_code. For example, an instance with Errors
    // null, Source "x" and ReturnCode null produces {"source":"x"}.
    private void GetErrorResponseSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Error.JsonModels.GetErrorResponse? value)
    {
        // A null instance becomes the JSON literal null instead of an object. This lets a null
        // response, or a null nested under a parent, round-trip.
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        // Every member below is optional in the output; an object with all members null is written
        // as {}.
        writer.WriteStartObject();

        // The list is read once into a local, so the getter runs a single time for both the null
        // test and the write. Its elements are then written by ListErrorInfoSerializeHandler.
        var __value_Errors = value.Errors;
        if (__value_Errors is not null)
        {
            writer.WritePropertyName((global::System.Text.Json.JsonEncodedText)PropName_errors);
            ListErrorInfoSerializeHandler(writer, __value_Errors);
        }

        // A null Source is omitted rather than written as null. WriteString writes the encoded
        // name and the escaped value in one call.
        var __value_Source = value.Source;
        if (__value_Source != null)
        {
            writer.WriteString(PropName_source, __value_Source);
        }

        // The property pattern unwraps the Nullable: the block runs only when a value is present,
        // and the binding holds the underlying ReturnCode.
        if (value.ReturnCode is {} __value_ReturnCode)
        {
            writer.WritePropertyName((global::System.Text.Json.JsonEncodedText)PropName_return_code);
            // ReturnCode has no inline writer here, so it is delegated to JsonSerializer with the
            // NullableReturnCode type info. That type info decides the encoding, and since
            // UseStringEnumConverter is off, an enum would be written as a number.
            global::System.Text.Json.JsonSerializer.Serialize(writer, __value_ReturnCode, NullableReturnCode);
        }

        writer.WriteEndObject();
    }

    // Describes the single argument the serializer gathers before creating a GetErrorResponse.
    // Position 0 refers to the first slot of the argument array used by the creator.
    private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] GetErrorResponseCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
    {
        new()
        {
            // IsMemberInitializer means Source is assigned through an object initializer, not
            // passed to a real constructor parameter, which is how a required property is
            // satisfied during reading.
            Name = "Source",
            ParameterType = typeof(string),
            Position = 0,
            IsNullable = false,
            IsMemberInitializer = true,
        },
    };

    // Returns the type info the serializer uses for AccessoryEvent under the given options.
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels.AccessoryEvent> Create_AccessoryEvent(global::System.Text.Json.JsonSerializerOptions options)
    {
        // When the options carry a converter registered at runtime that applies to AccessoryEvent,
        // the helper returns type info built around it, and the object metadata below is skipped.
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels.AccessoryEvent>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels.AccessoryEvent>? jsonTypeInfo))
        {
            // ObjectCreator is null, so the serializer cannot call a parameterless constructor
            // directly and must use the parameterized creator below.
            var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels.AccessoryEvent>
            {
                // The creator receives the collected arguments and sets HardwareId from args[0],
                // matching Position 0 in AccessoryEventCtorParamInit. Reordering either side would
                // assign the wrong value. The property initializer is a lambda that captures
                // options, so the descriptors are built only when first needed.
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static args => new global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels.AccessoryEvent() { HardwareId = (string)args[0] },
                PropertyMetadataInitializer = _ => AccessoryEventPropInit(options),
                ConstructorParameterMetadataInitializer = AccessoryEventCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels.AccessoryEvent).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly, binder: null, global::System.Array.Empty<global::System.Type>(), null),
                SerializeHandler = AccessoryEventSerializeHandler,
            };

            // Combines the creators, the descriptor initializers and
            // AccessoryEventSerializeHandler into one type info bound to options.
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels.AccessoryEvent>(options, objectInfo);
            // A null NumberHandling means this type follows the options' number handling rather
            // than setting its own.
            jsonTypeInfo.NumberHandling = null;
        }
        // This runs on both branches, so the type info is tagged with this context as its resolver
        // even when a runtime converter was used.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    // Returns descriptors for AccessoryEvent's two JSON members, hardware_id and events, in that
    // order.
    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] AccessoryEventPropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        // The size is 2, for HardwareId at index 0 and Events at index 1.
        var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];

        // Descriptor for HardwareId, exchanged on the wire as hardware_id, through static
        // cast-based accessors.
        var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels.AccessoryEvent),
            Converter = null,
            Getter = static obj => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels.AccessoryEvent)obj).HardwareId,
            Setter = static (obj, value) => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels.AccessoryEvent)obj).HardwareId = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "HardwareId",
            JsonPropertyName = "hardware_id",
            AttributeProviderFactory = static () => typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels.AccessoryEvent).GetProperty("HardwareId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
        };
        // HardwareId is bound to the options first, so it is the first member in the metadata
        // order.
        properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
        // The member is required, so JSON without hardware_id fails to deserialize. The same
        // member is supplied through the creator's argument array.
        properties[0].IsRequired = true;
        properties[0].IsGetNullable = false;
        properties[0].IsSetNullable = false;

        // Events is a list of strings with the wire name events.
        var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<string>?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels.AccessoryEvent),
            Converter = null,
            Getter = static obj => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels.AccessoryEvent)obj).Events,
            Setter = static (obj, value) => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels.AccessoryEvent)obj).Events = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Events",
            JsonPropertyName = "events",
            AttributeProviderFactory = static () => typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels.AccessoryEvent).GetProperty("Events", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly, binder: null, typeof(global::System.Collections.Generic.List<string>), global::System.Array.Empty<global::System.Type>(), null),
        };
        // Events is bound as the second member. It is not required, so a missing events property
        // leaves the value set by the model's own initialization.
        properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<string>?>(options, info1);
        properties[1].IsGetNullable = false;
        properties[1].IsSetNullable = false;
        return properties;
    }

    // Writes AccessoryEvent as hardware_id then events. For example, HardwareId "a" with Events
    // ["x","y"] produces {"hardware_id":"a","events":["x","y"]}.
    private void AccessoryEventSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Events.JsonModels.AccessoryEvent? value)
    {
        // A null event becomes the JSON literal null, so a null element inside a list of events
        // still produces valid JSON.
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();

        // A null HardwareId is skipped on output even though the member is required when reading.
        var __value_HardwareId = value.HardwareId;
        if (__value_HardwareId != null)
        {
            writer.WriteString(PropName_hardware_id, __value_HardwareId);
        }

        // The list is written by ListStringSerializeHandler after the property name. A null list
        // is omitted, while an empty list is written as [].
        var __value_Events = value.Events;
        if (__value_Events is not null)
        {
            writer.WritePropertyName((global::System.Text.Json.JsonEncodedText)PropName_events);
            ListStringSerializeHandler(writer, __value_Events);
        }

        // Closes the object opened by WriteStartObject. The two calls must stay paired or the
        // writer's output becomes invalid JSON.
        writer.WriteEndObject();
    }

    // Describes the single argument needed to create an AccessoryEvent; slot 0 is read by the
    // creator in Create_AccessoryEvent.
    private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] AccessoryEventCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
    {
        new()
        {
            // HardwareId is applied as a member initializer, and IsNullable false marks it as a
            // non-nullable string argument.
            Name = "HardwareId",
            ParameterType = typeof(string),
            Position = 0,
            IsNullable = false,
            IsMemberInitializer = true,
        },
    };
}
