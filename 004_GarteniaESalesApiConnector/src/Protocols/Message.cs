/*
 * One typed message from an API reply. Its type is read through the lowercase enum converter.
 */
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Protocols;

public class Message
{
    /// <summary>
    /// The type must arrive as lowercase text, for example "error".
    /// </summary>
    [JsonProperty("type"), JsonConverter(typeof(LowerCaseStringEnumConverter))]
    public MessageType Type { get; set; }
    
    [JsonProperty("text")]
    public string Text { get; set; } = null!;
}
