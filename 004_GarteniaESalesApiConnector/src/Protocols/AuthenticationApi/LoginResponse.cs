using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Protocols.AuthenticationApi;

/// <summary>
/// The Response object returned by Authenticated requests.
/// </summary>
[ExcludeFromCodeCoverage]
public class LoginResponse : ApiResponse
{
    /// <summary>
    /// Result data.
    /// </summary>
    [JsonProperty("result")]
    [return: NotNull]
    public required LoginResponseResult Result { get; set; }
}

/// <summary>
/// Login response result data.
/// </summary>
[ExcludeFromCodeCoverage]
public class LoginResponseResult : IApiResponseResult
{
    /// <summary>
    /// Token string read from result.token.
    /// </summary>
    [JsonProperty("token")]
    [return: NotNull]
    public required string Token { get; set; }
}
