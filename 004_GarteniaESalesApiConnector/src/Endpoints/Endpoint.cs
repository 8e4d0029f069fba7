/*
 * Shared base for the endpoint classes. It builds query strings, turns transport failures into
 * endpoint exceptions, maps HTTP 500 and 503 responses to dedicated exceptions and deserializes
 * JSON bodies. Callers run ThrowExceptionOnServerError before parsing so that an error body never
 * reaches the deserializer.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Gartenia.ESales.ApiConnector.Protocols;
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Gartenia.Util.Events;
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Endpoints;

public abstract class Endpoint
{
    protected static string BuildFilterLimitOffsetString(string filter=null, int? limit=null, int? offset=null)
    {
        // An empty collection whose ToString URL-encodes its pairs, e.g. limit 10 and offset 20
        // give "limit=10&offset=20".
        var queryParams = System.Web.HttpUtility.ParseQueryString(string.Empty);

        if (filter != null) queryParams.Add("filter", filter);
        if (limit != null) queryParams.Add("limit", limit.ToString());
        if (offset != null) queryParams.Add("offset", offset.ToString());

        // Returns null rather than an empty string when no parameter is set, so callers append "?"
        // only when needed.
        return queryParams.Count > 0 ? queryParams.ToString() : null;
    }

    protected static async Task<TResult> PerformExceptionHandledConnectorOperation<TResult>(Func<Task<TResult>> operation)
    {
        try
        {
            return await operation();
        }
        catch (Exception exception)
        {
            // Bad request setup or an invalid URI surfaces as a plain EndpointException.
            if (exception is InvalidOperationException || exception is UriFormatException)
            {
                throw new EndpointException(exception.Message);
            }

            // Network failures and timeouts are logged as a warning when a log dispatcher is
            // registered, then rethrown as recoverable.
            if (exception is HttpRequestException || exception is TaskCanceledException)
            {
                ServiceResolver.ResolveOptional<IEventDispatcher<LogEvent>>()?.Signal(
                    Log.From(operation.GetType())
                        .As(LogLevel.Warning)
                        .Stating("Connector operation failed. " + exception.Message)
                        .Raise()
                );
                throw new RecoverableEndpointException(exception.Message);
            }

            // Anything else propagates unchanged, including the server-error and parsing
            // exceptions.
            throw;
        }
    }



    protected static async Task<ApiResponse> GenericApiResponseFromResponse(HttpResponseMessage response)
    {
        await ThrowExceptionOnServerError(response);
        // An empty body deserializes to null, which becomes a default ApiResponse.
        return await ParseResponse<ApiResponse>(response) ?? new ApiResponse();
    }

    protected static async Task<TResponse> ParseResponse<TResponse>(HttpResponseMessage response)
    {
        // obtain result and deserialize it
        var responseContent = await GetResponseContent(response);
        try
        {
            return JsonConvert.DeserializeObject<TResponse>(responseContent, JsonSerializationBehavior.ExcludeAllNullValues);
        }
        catch (JsonException ex)
        {
            throw new EndpointException($"{ex.Message}{Environment.NewLine}Response body: {responseContent}");
        }
    }

    protected static async Task ThrowExceptionOnServerError(HttpResponseMessage response)
    {
        // Checks only 500 and 503; other codes, e.g. 404, fall through to parsing.
        if (response.StatusCode == HttpStatusCode.InternalServerError)
        {
            var error = await GetResponseContent(response);
            // Falls back to the reason phrase when the 500 body is empty.
            if (string.IsNullOrEmpty(error)) error = response.ReasonPhrase ?? "";
            throw new InternalServerErrorException(error);
        }
        if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
        {
            throw new ServiceUnavailableException(response.ReasonPhrase ?? "");
        }
    }

    protected static async Task<string> GetResponseContent(HttpResponseMessage response) => await response.Content.ReadAsStringAsync().ConfigureAwait(false);
}
