using System.Diagnostics.CodeAnalysis;

namespace Gartenia.ESales.ApiConnector.Protocols.LoggingApi;

[ExcludeFromCodeCoverage]
public class UnauthorizedLogRequestException : System.Exception
{
    public UnauthorizedLogRequestException() {}
}
