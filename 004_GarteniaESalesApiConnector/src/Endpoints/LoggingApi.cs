using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Gartenia.ESales.ApiConnector.Models.Logging;
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Gartenia.ESales.ApiConnector.Protocols.LoggingApi;
using Gartenia.Util.Logging;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Endpoints;

/// <summary>
/// Sends log entries; this call is not wrapped, so transport failures reach the caller unchanged.
/// </summary>
public class LoggingApi: Endpoint
{
    private readonly ESalesApiConnector connector;

    public LoggingApi(ESalesApiConnector connector)
    {
        this.connector = connector;
    }

    /// <summary>
    /// Sends a log event to the Gartenia server.
    /// </summary>
    /// <param name="logEvent">The log event to send.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    /// <exception cref="UnauthorizedLogRequestException">If the Gartenia server rejected the request as unauthorized.</exception>
    /// <exception cref="InternalServerErrorException">If the Gartenia server returned an response with the 'InternalServerError' status code.</exception>
    /// <exception cref="ServiceUnavailableException">If the Gartenia server returned an response with the 'ServiceUnavailable' status code.</exception>
    public async Task Log(LogEvent logEvent)
    {
        var content = JsonConvert.SerializeObject(BuildLogRequestFromEvent(logEvent), JsonSerializationBehavior.ExcludeAllNullValues);
        var response = await connector.PostAsync("log", content);
        // A 500 or 503 throws here before the unauthorized check.
        await ThrowExceptionOnServerError(response);

        // Only 401 is treated as an error here; other non-success statuses pass silently.
        if (response?.StatusCode == HttpStatusCode.Unauthorized)
        {
            throw new UnauthorizedLogRequestException();
        }
    }

    private static LogData BuildLogRequestFromEvent(LogEvent logEvent)
    {
        var moduleString = "";
        var contextString = "";
        if (!string.IsNullOrEmpty(logEvent.Module)) moduleString = $"Module: {logEvent.Module} ";
        // Context pairs are flattened, e.g. a=1 and b=2 give "[Context: a=1; b=2]".
        if (logEvent.Context.Count > 0)
        {
            var contextPairs = new List<string>();
            foreach (var pair in logEvent.Context)
            {
                contextPairs.Add($"{pair.Key}={pair.Value}");
            }

            contextString = $"[Context: {string.Join("; ", contextPairs)}]";
        }
        
        // The module and context text go into Data, and the message gets a fixed prefix.
        return new LogData()
        {
            Level = logEvent.Level,
            DateTime = logEvent.DateTime,
            Message = $"VelroNex: {logEvent.Message}",
            Data = $"{moduleString}{contextString}"
        };
    }
}
