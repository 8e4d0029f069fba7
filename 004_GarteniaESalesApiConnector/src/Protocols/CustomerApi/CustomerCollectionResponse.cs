/*
 * Typed reply envelope for customer lists: JSON "result" maps to CustomerCollectionResponseResult,
 * whose "customers" array is read into a list of Customer objects.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.ESales.ApiConnector.Models.Customer;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Protocols.CustomerApi;

[ExcludeFromCodeCoverage]
public class CustomerCollectionResponse : ApiResponse
{
    [JsonProperty("result")]
    [return: NotNull]
    public required CustomerCollectionResponseResult Result { get; set; }
}

[ExcludeFromCodeCoverage]
public class CustomerCollectionResponseResult : IApiResponseResult
{
    [JsonProperty("customers")]
    [return: NotNull]
    public required List<Customer> Customers { get; set; }
}
