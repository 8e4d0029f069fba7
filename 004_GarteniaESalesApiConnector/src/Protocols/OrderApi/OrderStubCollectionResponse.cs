/*
 * Reply shapes for an order listing: a result payload holding the order stubs under the key
 * "orders".
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Gartenia.ESales.ApiConnector.Models.Order;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Protocols.OrderApi;

[ExcludeFromCodeCoverage]
public class OrderStubCollectionResponse : ApiResponse
{
    [JsonProperty("result")]
    public required OrderStubCollectionResponseResult Result { get; set; }
}

[ExcludeFromCodeCoverage]
public class OrderStubCollectionResponseResult : IApiResponseResult
{
    /// <summary>
    /// Even though the list starts empty, "required" still makes object initializers set it.
    /// </summary>
    [JsonProperty("orders")]
    public required List<OrderStub> Orders { get; set; } = new();
}
