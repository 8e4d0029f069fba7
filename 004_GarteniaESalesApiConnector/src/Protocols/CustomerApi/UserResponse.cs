/*
 * Typed reply envelope for one user, whose "user" object is read as a User; Result has no
 * JsonProperty attribute, so it is matched by its own property name.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.ESales.ApiConnector.Models.Customer;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Protocols.CustomerApi;

[ExcludeFromCodeCoverage]
public class UserResponse : ApiResponse
{
    [return: NotNull]
    public required UserResponseResult Result { get; set; }
}

[ExcludeFromCodeCoverage]
public class UserResponseResult : IApiResponseResult
{
    [JsonProperty("user")]
    [return: NotNull]
    public required User User { get; set; }
}
