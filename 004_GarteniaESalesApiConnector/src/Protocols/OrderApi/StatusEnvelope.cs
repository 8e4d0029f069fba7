using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Protocols.OrderApi;

/// <summary>
/// Request body that wraps a status under the same key a status response is read from.
/// </summary>
[ExcludeFromCodeCoverage]
public class StatusEnvelope<T>
{
    [JsonProperty("status_data")]
    public T Status { get; }

    public StatusEnvelope(T status)
    {
        Status = status;
    }
}
