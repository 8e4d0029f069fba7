/*
 * Reads a product JSON object as either an order Bulkgood or a Wastetype by elimination: each
 * candidate is dropped once a property name appears that none of its JsonProperty attributes
 * declares, and surviving candidates are filled by reflection as the values stream past. Bulkgood
 * wins when both survive; writing is not supported.
 */
using System.Globalization;
using System.Reflection;
using Gartenia.ESales.ApiConnector.Models.Order;
using Newtonsoft.Json;
using Product = Gartenia.ESales.ApiConnector.Models.Catalog.Product;

namespace Gartenia.ESales.ApiConnector.Protocols.Json.Order;

internal class ProductReadConverter : JsonConverter<Product>
{
    /// <inheritdoc />
    public override bool CanRead => true;

    /// <inheritdoc />
    public override bool CanWrite => false;

    /// <inheritdoc />
    public override Product ReadJson(JsonReader reader, Type objectType, Product? existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        // A null product stays null; only an object is read, so the reader never runs on into the
        // properties of the enclosing object.
        if (reader.TokenType == JsonToken.Null)
            return null!;
        // Arrays and scalars can be neither type.
        if (reader.TokenType != JsonToken.StartObject)
            throw new JsonException($"Cannot deserialize {reader.TokenType} as either Bulkgood or Wastetype");

        // A candidate set to null is ruled out and receives no further values.
        Wastetype? wastetypeResult = new();
        Bulkgood? bulkgoodResult = new();

        bool bulkgoodRuledOut = false;
        bool wastetypeRuledOut = false;

        bool stop = false;
        while (!stop && reader.Read())
        {
            switch (reader.TokenType)
            {
                case JsonToken.PropertyName:
                    string? propertyName = (string?)reader.Value;
                    // Moves onto the value so reader.Value below holds it rather than the name.
                    reader.Read();

                    // Names match attributes exactly; e.g. a name only Wastetype declares nulls
                    // bulkgoodResult, and later values go to wastetypeResult alone.
                    if (!TypeHasJsonProperty(typeof(Bulkgood), propertyName ?? ""))
                    {
                        bulkgoodRuledOut = true;
                        bulkgoodResult = null;
                    }

                    if (!TypeHasJsonProperty(typeof(Wastetype), propertyName ?? ""))
                    {
                        wastetypeRuledOut = true;
                        wastetypeResult = null;
                    }

                    if (null != bulkgoodResult)
                    {
                        SetValueByJsonProperty(propertyName, reader.Value, bulkgoodResult);
                    }

                    if (null != wastetypeResult)
                    {
                        SetValueByJsonProperty(propertyName, reader.Value, wastetypeResult);
                    }

                    break;
                case JsonToken.EndObject:
                    stop = true;
                    break;
            }
        }

        // Both dropped means the names fit neither type, e.g. one name only Bulkgood declares and
        // another only Wastetype declares.
        if (bulkgoodRuledOut && wastetypeRuledOut)
        {
            throw new JsonException("Cannot deserialize Json as either Bulkgood or Wastetype due to contradicting properties");
        }

        // When no name ruled Bulkgood out, including an empty object, it is chosen even if
        // Wastetype also fits.
        if (null != bulkgoodResult)
        {
            return bulkgoodResult;
        }

        return wastetypeResult;
    }

    /// <summary>
    /// Unknown names leave the instance untouched; a null value is assigned as null.
    /// </summary>
    private static void SetValueByJsonProperty(string? jsonPropertyName, object? value, object instance)
    {
        PropertyInfo? propertyInfo = GetPropertyByJsonPropertyAttribute(instance.GetType(), jsonPropertyName ?? "");
        if (null != propertyInfo)
        {
            if (value != null)
            {
                var propertyType = propertyInfo.PropertyType;
                Type? underlyingType;
                // Convert.ChangeType cannot target Nullable<T>, so conversion aims at T.
                if ((underlyingType = Nullable.GetUnderlyingType(propertyType)) != null)
                    propertyType = Nullable.GetUnderlyingType(propertyType) ?? Type.Missing.GetType();

                // Enums match when the lowercased GetStringValue text, or the member name when
                // that is null, equals the token text; with no match the raw value stays.
                if (propertyType.IsSubclassOf(typeof(Enum)))
                {
                    var enumOptions = Activator.CreateInstance(typeof(List<>).MakeGenericType(propertyType), Enum.GetValues(propertyType)) as System.Collections.IList;
                    foreach (var item in enumOptions ?? Array.Empty<object>())
                    {
                        string? optionText = (item as Enum)?.GetStringValue() ?? item?.ToString();
                        if (optionText?.ToLower() == value.ToString()) value = item;
                    }
                }
                else
                {
                    // Other types are converted with '.' as decimal separator, so a long read from
                    // JSON fits an int property and "2.5" parses as 2.5 in any culture.
                    value = Convert.ChangeType(value, propertyType, new NumberFormatInfo { NumberDecimalSeparator = "." });
                }
            }
            propertyInfo.SetValue(instance, value);
        }
    }

    private static bool TypeHasJsonProperty(Type type, string propertyName)
    {
        return GetPropertyByJsonPropertyAttribute(type, propertyName) != null;
    }

    /// <summary>
    /// Returns the first public property whose JsonProperty name equals the given name exactly, or
    /// null.
    /// </summary>
    private static PropertyInfo? GetPropertyByJsonPropertyAttribute(Type type, string jsonPropertyName)
    {
        foreach (var propertyInfo in type.GetProperties())
        {
            if (propertyInfo.GetCustomAttributes(typeof(JsonPropertyAttribute), false) is JsonPropertyAttribute[] jsonPropertyAttributes)
            {
                foreach (var jsonPropertyAttribute in jsonPropertyAttributes)
                {
                    if (jsonPropertyAttribute.PropertyName == jsonPropertyName)
                    {
                        return propertyInfo;
                    }
                }
            }
        }

        return null;
    }

    /// <inheritdoc />
    public override void WriteJson(JsonWriter writer, Product? value, JsonSerializer serializer)
    {
        // The serializer never calls this, because CanWrite is false.
        throw new NotSupportedException();
    }
}
