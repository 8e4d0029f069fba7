/*
 * Declares an internal class that has no members of its own.
 */
namespace Gartenia.ESales.ApiConnector;

internal class Duplicator
{
}
