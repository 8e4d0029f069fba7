/*
 * Holds one log entry for JSON serialization under snake_case keys, with the level written as a
 * lower-case enum string.
 */
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Gartenia.Util.Logging;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace Gartenia.ESales.ApiConnector.Models.Logging;

[ExcludeFromCodeCoverage]
public class LogData
{
	[JsonProperty("log_level")]
	[JsonConverter(typeof(LowerCaseStringEnumConverter))]
	public LogLevel Level { get; set; }

	[JsonProperty("log_message")]
	public string? Message { get; set; }

    [JsonProperty("log_data")]
    public string? Data { get; set; }

    /// <summary>
    /// Defaults to the UTC time of construction, so an entry whose time is never set carries its
    /// creation time.
    /// </summary>
    [JsonProperty("log_datetime")]
	[JsonConverter(typeof(StringDateTimeConverter))]
	public DateTime DateTime { get; set; } = DateTime.UtcNow;
}
