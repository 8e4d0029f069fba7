/*
 * Generic reply shapes for a list of resources of any resource subtype, read from the key
 * "resources".
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Gartenia.ESales.ApiConnector.Models.Resource;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Protocols.ResourceApi;

[ExcludeFromCodeCoverage]
public class ResourceCollectionResponse<TResource> : ApiResponse where TResource : Resource
{
    /// <summary>
    /// The type parameter keeps the payload typed, so callers get the concrete resource list
    /// without casting.
    /// </summary>
    [JsonProperty("result")]
    public required ResourceCollectionResponseResult<TResource> Result { get; set; }
}

[ExcludeFromCodeCoverage]
public class ResourceCollectionResponseResult<TResource> : IApiResponseResult where TResource : Resource
{
    [JsonProperty("resources")]
    public required List<TResource> Resources { get; set; }
}
