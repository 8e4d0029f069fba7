/*
 * Typed reply envelope for order types: JSON "result" maps to OrderTypeCollectionResponseResult,
 * whose "ordertypes" array is read into a list of OrderType objects.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.ESales.ApiConnector.Models.Catalog;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Protocols.CatalogApi;

[ExcludeFromCodeCoverage]
public class OrderTypeCollectionResponse : ApiResponse
{
    [JsonProperty("result")]
    [return: NotNull]
    public required OrderTypeCollectionResponseResult Result { get; set; }
}

[ExcludeFromCodeCoverage]
public class OrderTypeCollectionResponseResult : IApiResponseResult
{
    [JsonProperty("ordertypes")]
    [return: NotNull]
    public required List<OrderType> OrderTypes { get; set; }
}
