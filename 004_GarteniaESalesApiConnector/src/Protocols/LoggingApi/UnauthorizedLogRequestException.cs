/*
 * Exception with no message or data, raised for an unauthorized log request.
 */
using System.Diagnostics.CodeAnalysis;

namespace Gartenia.ESales.ApiConnector.Protocols.LoggingApi;

[ExcludeFromCodeCoverage]
public class UnauthorizedLogRequestException : Exception
{
    public UnauthorizedLogRequestException() {}
}
