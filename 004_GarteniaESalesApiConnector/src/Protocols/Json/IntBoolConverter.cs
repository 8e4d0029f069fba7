/*
 * Converts between C# bool and JSON that stores flags as numbers. On write it emits 1 or 0. On
 * read it accepts numbers, booleans or numeric and boolean strings.
 */
using System;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Protocols.Json;

internal class IntBoolConverter : JsonConverter<bool>
{
    public override void WriteJson(JsonWriter writer, bool value, JsonSerializer serializer)
    {
        // Writing always produces an integer token, never true or false.
        writer.WriteValue(value ? 1 : 0);
    }

    public override bool ReadJson(JsonReader reader, Type objectType, bool existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        switch (reader.TokenType)
        {
            case JsonToken.Integer:
            case JsonToken.Float:
            case JsonToken.Boolean:
                // Any nonzero number becomes true: 2 or 0.5 gives true, and 0 gives false.
                return Convert.ToBoolean(reader.Value);
            
            case JsonToken.String:
                var value = reader.Value?.ToString() ?? ""; 
                
                // Strings are tried in order: bool.TryParse takes "True" or "false" in any case,
                // then "0" or "3" as int, then "0.5" as float.
                if (bool.TryParse(value, out var result))
                {
                    return result;
                }

                if (int.TryParse(value, out var intResult))
                {
                    return Convert.ToBoolean(intResult);
                }

                if (float.TryParse(value, out var floatResult))
                {
                    return Convert.ToBoolean(floatResult);
                }

                throw new JsonSerializationException($"Cannot convert string '{value}' to bool");
            
            // Null and other tokens throw, because the target is a non-nullable bool.
            default:
                throw new JsonSerializationException($"Cannot convert TokenType {reader.TokenType} to bool");
        }
    }
}
