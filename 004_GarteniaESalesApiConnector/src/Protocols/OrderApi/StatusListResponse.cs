/*
 * Reply shapes for a list of statuses: a result payload holding the statuses under the key
 * "status_list".
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Gartenia.ESales.ApiConnector.Models.Order;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Protocols.OrderApi;

[ExcludeFromCodeCoverage]
public class StatusListResponse : ApiResponse
{
    [JsonProperty("result")]
    public required StatusListResponseResult Result { get; set; }
}

[ExcludeFromCodeCoverage]
public class StatusListResponseResult : IApiResponseResult
{
    /// <summary>
    /// Even though the list starts empty, "required" still makes object initializers set it.
    /// </summary>
    [JsonProperty("status_list")]
    public required List<Status> StatusList { get; set; } = new();
}
