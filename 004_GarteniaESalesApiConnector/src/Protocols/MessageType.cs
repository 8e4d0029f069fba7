/*
 * Three message kinds without StringValue tags, so Success, Info and Error are 0, 1 and 2.
 */
namespace Gartenia.ESales.ApiConnector.Protocols
{
    public enum MessageType
    {
        Success,
        Info,
        Error
    }
}
