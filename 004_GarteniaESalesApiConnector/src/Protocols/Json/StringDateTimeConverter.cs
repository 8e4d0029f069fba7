/*
 * Converts DateTime values to and from strings in the fixed "yyyy-MM-dd HH:mm:ss" form in both
 * directions, rejecting any other token or layout with a JsonSerializationException.
 */
using System.Globalization;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Protocols.Json;

internal class StringDateTimeConverter : JsonConverter<DateTime>
{
    /// <summary>
    /// DateTime format of the api
    /// </summary>
    protected const string DATE_TIME_FORMAT = "yyyy-MM-dd HH:mm:ss";

    /// <inheritdoc />
    public override DateTime ReadJson(JsonReader reader, Type objectType, DateTime existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.String)
        {
            string? s = reader.Value?.ToString() ?? "";

            // Exact parse: a missing seconds part, a 'T' separator or a zone suffix fails, and the
            // result has unspecified Kind.
            if (DateTime.TryParseExact(s, DATE_TIME_FORMAT, new DateTimeFormatInfo(), DateTimeStyles.None, out var dt))
            {
                return dt;
            }

            throw new JsonSerializationException("Cannot convert string '" + s + "' to DateTime");
        }

        // Non-string tokens, including JSON null, are not accepted.
        throw new JsonSerializationException($"Cannot convert TokenType {reader.TokenType} to DateTime");
    }

    /// <inheritdoc />
    public override void WriteJson(JsonWriter writer, DateTime value, JsonSerializer serializer)
    {
        writer.WriteValue(value.ToString(DATE_TIME_FORMAT, CultureInfo.InvariantCulture));
    }
}
