/*
 * Exception that carries only a message and adds no members.
 */
namespace Gartenia.ESales.ApiConnector.Protocols.CatalogApi;

public class CatalogException(string message) : Exception(message)
{
}
