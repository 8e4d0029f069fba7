/*
 * Generic reply shapes for one resource of any resource subtype, read from the key "resource".
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.ESales.ApiConnector.Models.Resource;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Protocols.ResourceApi;

[ExcludeFromCodeCoverage]
public class ResourceResponse<TResource> : ApiResponse where TResource : Resource
{
    /// <summary>
    /// Required means any object initializer must set this result.
    /// </summary>
    [JsonProperty("result")]
    public required ResourceResponseResult<TResource> Result { get; set; }
}

[ExcludeFromCodeCoverage]
public class ResourceResponseResult<TResource> : IApiResponseResult where TResource : Resource
{
    [JsonProperty("resource")]
    public required TResource Resource { get; set; }
}
