/*
 * Typed reply envelope for units: JSON "result" maps to UnitCollectionResponseResult, whose
 * "units" array is read into a list of Unit objects.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.ESales.ApiConnector.Models.Catalog;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Protocols.CatalogApi;

[ExcludeFromCodeCoverage]
public class UnitCollectionResponse : ApiResponse
{
    [JsonProperty("result")]
    [return: NotNull]
    public required UnitCollectionResponseResult Result { get; set; }
}

[ExcludeFromCodeCoverage]
public class UnitCollectionResponseResult : IApiResponseResult
{
    [JsonProperty("units")]
    [return: NotNull]
    public required List<Unit> Units { get; set; }
}
