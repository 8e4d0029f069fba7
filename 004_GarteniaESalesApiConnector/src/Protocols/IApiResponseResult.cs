namespace Gartenia.ESales.ApiConnector.Protocols;

/// <summary>
/// Marks the content of a response's "result" object; each response type names its own.
/// </summary>
public interface IApiResponseResult
{
}
