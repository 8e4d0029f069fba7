using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Protocols.ConfigApi;

/// <summary>
/// The Response object returned by Config requests.
/// </summary>
[ExcludeFromCodeCoverage]
public class ConfigResponse : ApiResponse
{
    /// <summary>
    /// Response data.
    /// </summary>
    [JsonProperty("result")]
    [return: NotNull]
    public required ConfigResponseResult Result { get; set; }
}

/// <summary>
/// Config response result data.
/// </summary>
[ExcludeFromCodeCoverage]
public class ConfigResponseResult : IApiResponseResult
{
    /// <summary>
    /// The setting arrives as a single string under result.value.
    /// </summary>
    [JsonProperty("value")]
    [return: NotNull]
    public required string Value { get; set; }
}
