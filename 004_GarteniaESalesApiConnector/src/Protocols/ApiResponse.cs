/*
 * Base shape of an API reply: a result payload plus a list of typed messages.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Protocols;

public class ApiResponse
{
    [JsonProperty("result")]
    public IApiResponseResult? Result { get; set; }
    
    /// <summary>
    /// A reply counts as successful unless some message has type Error. An empty message list
    /// therefore counts as success.
    /// </summary>
    public bool IsSuccessResponse()
    {
        foreach (var message in Messages)
        {
            if (message.Type == MessageType.Error) return false;
        }
        return true;
    }
    
    [JsonProperty("messages")]
    public List<Message> Messages { get; set; } = new();
}
