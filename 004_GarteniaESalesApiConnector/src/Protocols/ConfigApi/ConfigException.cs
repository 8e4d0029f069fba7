/*
 * Exception that carries only a message and adds no members.
 */
namespace Gartenia.ESales.ApiConnector.Protocols.ConfigApi;

public class ConfigException(string message) : Exception(message)
{
}
