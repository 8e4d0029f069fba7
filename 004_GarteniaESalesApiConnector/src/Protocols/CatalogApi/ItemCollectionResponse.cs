/*
 * Typed reply envelope for item lists: JSON "result" maps to ItemCollectionResponseResult, whose
 * "items" array is read into a list of the Item subtype chosen as TItem.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.ESales.ApiConnector.Models.Catalog;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Protocols.CatalogApi;

[ExcludeFromCodeCoverage]
public class ItemCollectionResponse<TItem> : ApiResponse where TItem : Item
{
    [JsonProperty("result")]
    [return: NotNull]
    public required ItemCollectionResponseResult<TItem> Result { get; set; }
}

[ExcludeFromCodeCoverage]
public class ItemCollectionResponseResult<TItem> : IApiResponseResult where TItem : Item
{
    [JsonProperty("items")]
    [return: NotNull]
    public required List<TItem> Items { get; set; }
}
