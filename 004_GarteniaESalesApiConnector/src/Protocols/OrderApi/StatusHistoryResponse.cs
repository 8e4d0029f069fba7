/*
 * Reply shapes for an order's status history: a result payload holding the list of history entries
 * under the key "history".
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Gartenia.ESales.ApiConnector.Models.Order;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Protocols.OrderApi;

[ExcludeFromCodeCoverage]
public class StatusHistoryResponse : ApiResponse
{
    [JsonProperty("result")]
    public required StatusHistoryResponseResult Result { get; set; }
}

[ExcludeFromCodeCoverage]
public class StatusHistoryResponseResult : IApiResponseResult
{
    /// <summary>
    /// Even though the list starts empty, "required" still makes object initializers set it.
    /// </summary>
    [JsonProperty("history")]
    public required List<HistoryStatus> History { get; set; } = new();
}
