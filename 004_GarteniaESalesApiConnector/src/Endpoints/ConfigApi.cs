using System;
using System.Net.Http;
using System.Threading.Tasks;
using Gartenia.ESales.ApiConnector.Protocols;
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Newtonsoft.Json;
using Gartenia.ESales.ApiConnector.Protocols.ConfigApi;

namespace Gartenia.ESales.ApiConnector.Endpoints;

/// <summary>
/// Config endpoint: parse failures are reported as ConfigException, status faults keep their own
/// types.
/// </summary>
public class ConfigApi: Endpoint
{
    private readonly ESalesApiConnector connector;

    public ConfigApi(ESalesApiConnector connector)
    {
        this.connector = connector;
    }

    /// <summary>
    /// Retrieves the current system config for a given path and code
    /// </summary>
    /// <param name="path">The system config path, should begin with a '/', must not contain a trailing '/', may contains '/'s to define nested hierarchies, e.g. '/esales/terminal/schemas'</param>
    /// <param name="code">The system config item code, e.g. 'catalogSchema'</param>
    /// <returns>An instance of the 'ConfigResponse'.</returns>
    /// <exception cref="RecoverableEndpointException">If the Gartenia server was not reachable.</exception>
    /// <exception cref="InternalServerErrorException">If the Gartenia server returned an response with the 'InternalServerError' status code.</exception>
    /// <exception cref="ServiceUnavailableException">If the Gartenia server returned an response with the 'ServiceUnavailable' status code.</exception>
    /// <exception cref="ConfigException">If the response from the Gartenia server denied / indicates that the request (or the application) was not processed successfully. (HTTP-500)</exception>
    public async Task<ConfigResponse> GetSystemConfigByPathAndCode(string path, string code)
    {
        // Slashes become dashes so the nested path fits in one URL segment, e.g.
        // "/esales/terminal/schemas" becomes "-esales-terminal-schemas".
        path = path.Replace("/", "-");
        return await PerformExceptionHandledConnectorOperation(async () =>
        {
            var response = await connector.GetAsync($"system-config/{path}/{code}");
            return await ConfigFromResponse(response);
        });
    }

    /// <summary>
    /// Wraps the value as {"content": ...}; JsonRequired makes serialization fail if Content is
    /// null.
    /// </summary>
    private class ContentWrapper<T>
    {
        [JsonRequired]
        [JsonProperty("content")] public T Content { get; set; }

        public ContentWrapper(T content)
        {
            Content = content;
        }
    }

    /// <summary>
    /// Updates the current system config for a given path and code
    /// </summary>
    /// <param name="path">The system config path, should begin with a '/', must not contain a trailing '/', may contains '/'s to define nested hierarchies, e.g. '/esales/terminal/schemas' </param>
    /// <param name="code">The system config item code, e.g. 'catalogSchema'</param>
    /// <param name="value">The value for the 'content' field</param>
    /// <returns>An instance of the 'ConfigResponse'.</returns>
    /// <exception cref="RecoverableEndpointException">If the Gartenia server was not reachable.</exception>
    /// <exception cref="InternalServerErrorException">If the Gartenia server returned an response with the 'InternalServerError' status code.</exception>
    /// <exception cref="ServiceUnavailableException">If the Gartenia server returned an response with the 'ServiceUnavailable' status code.</exception>
    /// <exception cref="ConfigException">If the response from the Gartenia server denied / indicates that the request (or the application) was not processed successfully. (HTTP-500)</exception>
    public async Task<ConfigResponse> UpdateSystemConfigByPathAndCode(string path, string code, string value)
    {
        path = path.Replace("/", "-");
        // The value is sent as a string inside the wrapper, so structured config must be passed
        // already serialized.
        var content = JsonConvert.SerializeObject(new ContentWrapper<string>(value), JsonSerializationBehavior.ExcludeAllNullValues);

        return await PerformExceptionHandledConnectorOperation(async () =>
        {
            var response = await connector.PatchAsync($"system-config/{path}/{code}", content);
            return await ConfigFromResponse(response);
        });
    }

    private static async Task<ConfigResponse> ConfigFromResponse(HttpResponseMessage response)
    {
        return await ParseResponse<ConfigResponse>(response);
    }

    /// <summary>
    /// Hides the base ParseResponse so every caller in this class gets ConfigException for bad
    /// bodies.
    /// </summary>
    protected static new async Task<TResponse> ParseResponse<TResponse>(HttpResponseMessage response)
    {
        // Runs before the base parse so 500 and 503 keep their specific exception types instead of
        // becoming ConfigException.
        await ThrowExceptionOnServerError(response);
        try
        {
            return await Endpoint.ParseResponse<TResponse>(response);
        }
        catch (EndpointException ex)
        {
            throw new ConfigException(ex.Message);
        }
    }
}
