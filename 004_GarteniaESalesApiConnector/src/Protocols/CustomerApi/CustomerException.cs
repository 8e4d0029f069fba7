/*
 * Exception that carries only a message and adds no members.
 */
namespace Gartenia.ESales.ApiConnector.Protocols.CustomerApi;

public class CustomerException(string message) : Exception(message)
{
}
