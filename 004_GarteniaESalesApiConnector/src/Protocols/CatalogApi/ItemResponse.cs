/*
 * Typed reply envelope for one item: JSON "result" maps to ItemResponseResult, whose "item" object
 * is read as the Item subtype chosen as TItem.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.ESales.ApiConnector.Models.Catalog;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Protocols.CatalogApi;

[ExcludeFromCodeCoverage]
public class ItemResponse<TItem> : ApiResponse where TItem : Item
{
    [JsonProperty("result")]
    [return: NotNull]
    public required ItemResponseResult<TItem> Result { get; set; }
}

[ExcludeFromCodeCoverage]
public class ItemResponseResult<TItem> : IApiResponseResult where TItem : Item
{
    [JsonProperty("item")]
    [return: NotNull]
    public required TItem Item { get; set; }
}
