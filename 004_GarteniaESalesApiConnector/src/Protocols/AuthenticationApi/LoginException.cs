/*
 * Exception that carries only a message, passed on to Exception.
 */
namespace Gartenia.ESales.ApiConnector.Protocols.AuthenticationApi;

public class LoginException : Exception
{
    public LoginException(string message) : base(message)
    {
    }
}
