/*
 * Enum converter that writes and reads values as lowercase strings. It prefers a member's
 * StringValueAttribute text over its name, and it handles nullable enums.
 */
using System;
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Gartenia.ESales.ApiConnector.Protocols.Json;

internal class LowerCaseStringEnumConverter : StringEnumConverter
{
    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        // For example, a member named Error with no attribute is written as "error".
        if (value is Enum enumValue)
        {
            var stringValue = enumValue.GetStringValue() ?? value.ToString();
            writer.WriteValue(stringValue?.ToLower());
            return;
        }

        base.WriteJson(writer, value, serializer);
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        // For a nullable enum, a JSON null becomes null before any matching is tried.
        var underlyingType = Nullable.GetUnderlyingType(objectType);
        if (null != underlyingType && underlyingType.IsSubclassOf(typeof(Enum)))
        {
            if (reader.Value == null)
            {
                return null;
            }
            
            objectType = Nullable.GetUnderlyingType(objectType) ?? Type.Missing.GetType();
        }
        
        if (objectType.IsSubclassOf(typeof(Enum)))
        {
            // This builds a list from all defined values of the enum, so each option can be tested
            // in turn.
            var listOfEnumOptions = (Activator.CreateInstance(typeof(List<>).MakeGenericType(objectType), Enum.GetValues(objectType)) as IList)!;
            var deserializeCandidateValue = reader.Value?.ToString();

            foreach (Enum enumOption in listOfEnumOptions)
            {
                var optionAsString = enumOption.GetStringValue() ?? enumOption.ToString();

                // Only the option text is lowercased, not the incoming value. So "error" matches,
                // but "Error" finds no option and throws below.
                if (optionAsString?.ToLower() == deserializeCandidateValue) return enumOption;
            }

            throw new JsonSerializationException("Cannot deserialize '" + deserializeCandidateValue + "' as enum-option of type " + objectType.Name);
        }
        
        // Non-enum types go to the base converter unchanged.
        return base.ReadJson(reader, objectType, existingValue, serializer);
    }
}
