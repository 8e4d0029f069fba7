/*
 * Exception that carries only a message and adds no members.
 */
namespace Gartenia.ESales.ApiConnector.Protocols.AddressApi;

public class AddressException(string message) : Exception(message)
{
}
