/*
 * Typed reply envelope for address lists: the JSON "result" object becomes an
 * AddressCollectionResponseResult, whose "addresses" array is read into a list of whichever
 * Address subtype the caller names as TAddress.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.ESales.ApiConnector.Models.Address;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Protocols.AddressApi;

[ExcludeFromCodeCoverage]
public class AddressCollectionResponse<TAddress> : ApiResponse where TAddress : Address
{
    [JsonProperty("result")]
    [return: NotNull]
    public required AddressCollectionResponseResult<TAddress> Result { get; set; }
}

[ExcludeFromCodeCoverage]
public class AddressCollectionResponseResult<TAddress> : IApiResponseResult where TAddress : Address
{
    [JsonProperty("addresses")]
    [return: NotNull]
    public required List<TAddress> Addresses { get; set; }
}
