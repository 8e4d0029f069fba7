/*
 * Reply shapes for one status entry. The entry is read from "status_data" as a history-status
 * model.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.ESales.ApiConnector.Models.Order;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Protocols.OrderApi;

[ExcludeFromCodeCoverage]
public class StatusResponse : ApiResponse
{
    [JsonProperty("result")]
    public required StatusResponseResult Result { get; set; }
}

[ExcludeFromCodeCoverage]
public class StatusResponseResult : IApiResponseResult
{
    /// <summary>
    /// The C# name Status differs from its JSON key.
    /// </summary>
    [JsonProperty("status_data")]
    public required HistoryStatus Status { get; set; }
}
