/*
 * Writes enums as upper-cased text and reads them back by comparing each option's upper-cased text
 * with the incoming string; non-enum values fall through to the base StringEnumConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Gartenia.ESales.ApiConnector.Protocols.Json;

internal class UpperCaseStringEnumConverter : StringEnumConverter
{
    /// <inheritdoc />
    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        if (value is Enum enumValue)
        {
            // Option text is the GetStringValue result, or the member name when that is null.
            string enumString = enumValue.GetStringValue() ?? (value.ToString() ?? "");
            writer.WriteValue(enumString?.ToUpper());
            return;
        }
        base.WriteJson(writer, value, serializer);
    }

    /// <inheritdoc />
    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        Type? underlyingType;
        // For a nullable enum a null token yields null; otherwise reading continues with the
        // underlying enum type.
        if ((underlyingType = Nullable.GetUnderlyingType(objectType)) != null && underlyingType.IsSubclassOf(typeof(Enum)))
        {
            if (reader.Value == null)
                return null;
            else
                objectType = Nullable.GetUnderlyingType(objectType) ?? Type.Missing.GetType();
        }

        if (objectType.IsSubclassOf(typeof(Enum)))
        {
            var enumOptions = Activator.CreateInstance(typeof(List<>).MakeGenericType(objectType), Enum.GetValues(objectType)) as System.Collections.IList;
            string? strValue = reader.Value?.ToString();
            foreach (var item in enumOptions)
            {
                string? optionText = (item as Enum)?.GetStringValue() ?? item?.ToString();
                // The incoming string is compared as it stands, so it must already be upper case:
                // option text "Bag" matches "BAG" but not "bag".
                if (optionText?.ToUpper() == strValue) return item;
            }
            throw new JsonSerializationException("Cannot deserialize '" + strValue + "' as enum-option of type " + objectType.Name);
        }

        return base.ReadJson(reader, objectType, existingValue, serializer);
    }
}
