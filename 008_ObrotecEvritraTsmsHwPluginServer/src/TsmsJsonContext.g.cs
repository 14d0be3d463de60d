namespace Obrotec.Evritra.Tsms.HwPluginServer
{
#pragma warning disable CS0649

    public partial class TsmsJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] AccessorySettingParamPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
    

            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[4];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySettingParam),
                Converter = null,
                Getter = static obj => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySettingParam)obj).Name,
                Setter = static (obj, value) => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySettingParam)obj).Name = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = "name",
                AttributeProviderFactory = static () => typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySettingParam).GetProperty("Name", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            properties[0].IsRequired = true;
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Text.Json.JsonElement>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySettingParam),
                Converter = null,
                Getter = static obj => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySettingParam)obj).CurrentValue,
                Setter = static (obj, value) => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySettingParam)obj).CurrentValue = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "CurrentValue",
                JsonPropertyName = "current_value",
                AttributeProviderFactory = static () => typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySettingParam).GetProperty("CurrentValue", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Text.Json.JsonElement), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Text.Json.JsonElement>(options, info1);

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<global::System.Text.Json.JsonElement>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySettingParam),
                Converter = null,
                Getter = static obj => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySettingParam)obj).DefaultValue,
                Setter = static (obj, value) => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySettingParam)obj).DefaultValue = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DefaultValue",
                JsonPropertyName = "default_value",
                AttributeProviderFactory = static () => typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySettingParam).GetProperty("DefaultValue", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Nullable<global::System.Text.Json.JsonElement>), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<global::System.Text.Json.JsonElement>>(options, info2);

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySettingParamLimits>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySettingParam),
                Converter = null,
                Getter = static obj => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySettingParam)obj).Limits,
                Setter = static (obj, value) => ((global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySettingParam)obj).Limits = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Limits",
                JsonPropertyName = "limits",
                AttributeProviderFactory = static () => typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySettingParam).GetProperty("Limits", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySettingParamLimits), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySettingParamLimits>(options, info3);

            return properties;
        }

        private void AccessorySettingParamSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySettingParam? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();


         var nameValue = value.Name;
         if (nameValue is not null)
         {
             writer.WriteString(PropName_name, nameValue);
         }
         writer.WritePropertyName(PropName_current_value);
         global::System.Text.Json.JsonSerializer.Serialize(writer, value.CurrentValue, JsonElement);
         if (value.DefaultValue is { } defaultValueValue)
         {
             writer.WritePropertyName(PropName_default_value);
             global::System.Text.Json.JsonSerializer.Serialize(writer, defaultValueValue, NullableJsonElement);
         }

         var limitsValue = value.Limits;
         if (limitsValue is not null)
         {
             writer.WritePropertyName(PropName_limits);
             AccessorySettingParamLimitsSerializeHandler(writer, limitsValue);
         }

        writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] AccessorySettingParamCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
    {
        new()
        {
            Name = "Name",
            ParameterType = typeof(string),
            Position = 0,
            IsNullable = false,
            IsMemberInitializer = true,
        },
    };

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySettingParamLimits> Create_AccessorySettingParamLimits(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySettingParamLimits>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySettingParamLimits> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySettingParamLimits>
                {
                    ObjectCreator = static () => new global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySettingParamLimits(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => AccessorySettingParamLimitsPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySettingParamLimits).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = AccessorySettingParamLimitsSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Obrotec.Evritra.Tsms.HwPluginServer.Api.Metadata.JsonModels.AccessorySettingParamLimits>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
#pragma warning restore CS0649
}
