/*
 * Typed reply envelope for a single address: JSON "result" maps to AddressResponseResult, whose
 * "address" object is read as the Address subtype the caller chooses as TAddress.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.ESales.ApiConnector.Models.Address;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Protocols.AddressApi;

[ExcludeFromCodeCoverage]
public class AddressResponse<TAddress> : ApiResponse where TAddress : Address
{
    [JsonProperty("result")]
    [return: NotNull]
    public required AddressResponseResult<TAddress> Result { get; set; }
}

[ExcludeFromCodeCoverage]
public class AddressResponseResult<TAddress> : IApiResponseResult where TAddress : Address
{
    [JsonProperty("address")]
    [return: NotNull]
    public required TAddress Address { get; set; }
}
