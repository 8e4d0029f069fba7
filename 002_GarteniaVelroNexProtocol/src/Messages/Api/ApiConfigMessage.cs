/*
 * Base for messages carrying an API base URL and token, both required.
 */
using System.Diagnostics.CodeAnalysis;

namespace Gartenia.VelroNex.Protocol.Messages.Api;

[ExcludeFromCodeCoverage]
public class ApiConfigMessage: Message
{
    public required string ApiBaseUrl { get; init; }
    
    public required string ApiToken { get; init; }
}
