/*
 * Raised by ThrowExceptionOnServerError when a response has status 500.
 */
namespace Gartenia.ESales.ApiConnector.Endpoints;

public class InternalServerErrorException : EndpointException
{
    public InternalServerErrorException(string message) : base(message) { }
}
