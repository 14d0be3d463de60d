/*
 * JSON converter that lets a list property accept either an array or a single value. Read returns
 * a list for an array, a one-element list for a scalar, and an empty list for null. Write emits an
 * array, or a JSON null for a null list. Elements go through the type metadata supplied by the
 * options.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Manifest;

public sealed class SingleOrListConverter<T> : JsonConverter<List<T>>
{
    public override List<T> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // The cast assumes the options supply metadata for T, as a source-generated context does.
        var info = (JsonTypeInfo<T>)options.GetTypeInfo(typeof(T));
        if (reader.TokenType == JsonTokenType.StartArray)
        {
            var list = new List<T>();
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndArray)
                    return list;
                var element = JsonSerializer.Deserialize(ref reader, info);
                // Null elements are dropped, so ["a", null] reads as a one-item list.
                if (element is not null)
                    list.Add(element);
            }
                
            // Reached when the input ends before the closing bracket.
            throw new JsonException("Incomplete JSON array.");
        }

        if (reader.TokenType == JsonTokenType.Null)
            return [];
        var item = JsonSerializer.Deserialize(ref reader, info);
        if (item is not null)
            return [item];
        return [];
    }

    public override void Write(Utf8JsonWriter writer, List<T>? value, JsonSerializerOptions options)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        var info = (JsonTypeInfo<T>)options.GetTypeInfo(typeof(T));
        writer.WriteStartArray();
        foreach (var item in value)
        {
            JsonSerializer.Serialize(writer, item, info);
        }
        writer.WriteEndArray();
    }
}
