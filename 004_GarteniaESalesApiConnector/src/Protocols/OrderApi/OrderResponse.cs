/*
 * Reply shapes for a single order: the base reply with its result narrowed to a payload that holds
 * one order.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.ESales.ApiConnector.Models.Order;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Protocols.OrderApi;

[ExcludeFromCodeCoverage]
public class OrderResponse : ApiResponse
{
    /// <summary>
    /// Required means any object initializer must set this result.
    /// </summary>
    [JsonProperty("result")]
    public required OrderResponseResult Result { get; set; }
}

[ExcludeFromCodeCoverage]
public class OrderResponseResult : IApiResponseResult
{
    [JsonProperty("order")]
    public required Order Order { get; set; }
}
