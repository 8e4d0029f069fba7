/*
 * Typed reply envelope for one customer: JSON "result" maps to CustomerResponseResult, whose
 * "customer" object is read as a Customer.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.ESales.ApiConnector.Models.Customer;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Protocols.CustomerApi;

[ExcludeFromCodeCoverage]
public class CustomerResponse : ApiResponse
{
    [JsonProperty("result")]
    [return: NotNull]
    public required CustomerResponseResult Result { get; set; }
}

[ExcludeFromCodeCoverage]
public class CustomerResponseResult : IApiResponseResult
{
    [JsonProperty("customer")]
    [return: NotNull]
    public required Customer Customer { get; set; }
}
