/*
 * Turns an optional JSON parameters object into a case-insensitive name-to-element dictionary,
 * then reads typed values from it by property name. Each getter reports a missing key or a value
 * of the wrong kind as a JsonException, so callers deal with one exception type for malformed
 * parameters.
 */
using System.Text.Json;

namespace Obrotec.Evritra.Tsms.HwPluginServer.Api.Extensions;

internal static class JsonElementExtension
{
    /// <summary>
    /// Clone detaches the element from the JsonDocument, so it stays usable after the using block
    /// disposes the document. Lazy parses it once, on first access of Null.
    /// </summary>
    private static readonly Lazy<JsonElement> NullElement = new(() =>
    {
        using var jsonDocument = JsonDocument.Parse("null");
        return jsonDocument.RootElement.Clone();
    });

    public static JsonElement Null => NullElement.Value;

    /// <summary>
    /// Creates a dictionary from the parameter dictionary, if the JsonElement is an object. The dictionary keys will
    /// be case insensitive.
    /// </summary>
    /// <param name="parameters">Parameter dictionary to convert. May be null.</param>
    public static Dictionary<string, JsonElement> ObjectToDictionary(this JsonElement? parameters)
    {
        // A missing parameters object gives an empty dictionary rather than an error, so later
        // getters fail with a per-key not-found message.
        if (!parameters.HasValue)
        {
            return [];
        }

        try
        {
            // Values are cloned so the dictionary outlives the source document. Keys that differ
            // only in case, such as "Id" and "id", make ToDictionary throw, which the catch below
            // reports.
            return parameters.Value.ValueKind switch
            {
                JsonValueKind.Object => parameters.Value.EnumerateObject()
                    .ToDictionary(p => p.Name, p => p.Value.Clone(), StringComparer.OrdinalIgnoreCase),
                _ => throw new InvalidOperationException("JsonElement is not an object.")
            };
        }
        catch (Exception exception)
        {
            // Any failure, whether a non-object kind or duplicate keys, is rethrown as a
            // JsonException carrying the element's text and the inner message.
            throw new JsonException($"Could not convert '{parameters.Value}' to Dictionary<string, JsonElement>. " +
                                    $"{exception.Message}");
        }
    }

    public static string GetStringValue(this Dictionary<string, JsonElement> parameters, string propertyName)
    {
        if (!parameters.TryGetValue(propertyName, out var element))
        {
            throw new JsonException($"Expected JsonElement '{propertyName}' not found.");
        }

        try
        {
            // GetString returns null for a JSON null. ThrowIfNull turns that into an exception, so
            // {"name": null} is reported as kind Null, the same way a number or object is
            // reported.
            var value = element.GetString();
            ArgumentNullException.ThrowIfNull(value);
            return value;
        }
        catch
        {
            throw new JsonException($"Expected JsonElement kind String; was '{element.ValueKind}'.");
        }
    }

    public static TEnum GetEnumValue<TEnum>(this Dictionary<string, JsonElement> parameters, string propertyName)
        where TEnum : struct
    {
        // Matching is case-insensitive, so "auto" parses as Auto. An unknown name throws
        // ArgumentException from Enum.Parse, which is not wrapped in a JsonException.
        return Enum.Parse<TEnum>(parameters.GetStringValue(propertyName), true);
    }

    public static bool GetBooleanValue(this Dictionary<string, JsonElement> parameters, string propertyName)
    {
        if (!parameters.TryGetValue(propertyName, out var element))
        {
            throw new JsonException($"Expected JsonElement '{propertyName}' not found.");
        }

        try
        {
            return element.GetBoolean();
        }
        catch
        {
            throw new JsonException($"Expected JsonElement kind Boolean; was '{element.ValueKind}'.");
        }
    }

    public static int GetIntValue(this Dictionary<string, JsonElement> parameters, string propertyName)
    {
        if (!parameters.TryGetValue(propertyName, out var element))
        {
            throw new JsonException($"Expected JsonElement '{propertyName}' not found.");
        }

        // A fractional number or one outside Int32, such as 2147483648, fails here and is reported
        // with kind Number.
        if (element.TryGetInt32(out var intValue))
        {
            return intValue;
        }

        throw new JsonException($"Expected JsonElement kind Int32; was '{element.ValueKind}'.");
    }

    public static double GetDoubleValue(this Dictionary<string, JsonElement> parameters, string propertyName)
    {
        if (!parameters.TryGetValue(propertyName, out var element))
        {
            throw new JsonException($"Expected JsonElement '{propertyName}' not found.");
        }

        // Only numbers beyond the double range fail this conversion.
        if (element.TryGetDouble(out var doubleValue))
        {
            return doubleValue;
        }

        throw new JsonException($"Expected JsonElement kind Double; was '{element.ValueKind}'.");
    }
}
