/*
 * Concrete connector that sends JSON requests through a shared HTTP client facade. Its constructor
 * builds every endpoint group through a factory and hands each one this connector. An auth token
 * set later applies to every request sent after that.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Gartenia.ESales.ApiConnector.Endpoints;
using Gartenia.Util.Http;

namespace Gartenia.ESales.ApiConnector;

public class GarteniaESalesApiConnector : ESalesApiConnector
{
    /// <summary>
    /// One client is shared by every endpoint, so its default headers affect every call.
    /// </summary>
    private readonly HttpClientFacade httpClient;

    /// <summary>
    /// Each "new" property hides the base property but reads and writes the base value, so both
    /// views return the same object. Only this class can assign it.
    /// </summary>
    public new AuthenticationApi Authentication
    {
        get => base.Authentication;
        private set => base.Authentication = value;
    }

    public new CustomerApi Customer
    {
        get => base.Customer;
        private set => base.Customer = value;
    }

    public new AddressApi Address
    {
        get => base.Address;
        private set => base.Address = value;
    }

    public new CatalogApi Catalog
    {
        get => base.Catalog;
        private set => base.Catalog = value;
    }

    public new OrderApi Order
    {
        get => base.Order;
        private set => base.Order = value;
    }

    public new LoggingApi Logging
    {
        get => base.Logging;
        private set => base.Logging = value;
    }

    public new ConfigApi Config
    {
        get => base.Config;
        private set => base.Config = value;
    }

    public new ResourceApi Resource
    {
        get => base.Resource;
        private set => base.Resource = value;
    }

    public new TaskApi Task
    {
        get => base.Task;
        private set => base.Task = value;
    }

    public new DisposalVerificationApi DisposalVerification
    {
        get => base.DisposalVerification;
        private set => base.DisposalVerification = value;
    }

    /// <summary>
    /// The client is stored before the factory runs, because the endpoints get this connector while
    /// it is still being built. Each endpoint is created once, in this fixed order.
    /// </summary>
    public GarteniaESalesApiConnector(HttpClientFacade httpClient, IESalesApiEndpointFactory endpointFactory)
    {
        this.httpClient = httpClient;

        Authentication = endpointFactory.GetAuthentication(this);
        Customer = endpointFactory.GetCustomer(this);
        Address = endpointFactory.GetAddress(this);
        Order = endpointFactory.GetOrder(this);
        Catalog = endpointFactory.GetCatalog(this);
        Logging = endpointFactory.GetLogging(this);
        Config = endpointFactory.GetConfig(this);
        Resource = endpointFactory.GetResource(this);
        Task = endpointFactory.GetTask(this);
        DisposalVerification = endpointFactory.GetDisposalVerification(this);
    }

    /// <summary>
    /// This replaces the Bearer header on the shared client, so every later request from any
    /// endpoint uses the new token.
    /// </summary>
    public virtual void SetAuthToken(string token)
    {
        httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
    }

    /// <summary>
    /// ConfigureAwait(false) keeps continuations off the caller's synchronization context.
    /// </summary>
    protected internal override async Task<HttpResponseMessage> PostAsync(string requestUri, string content)
    {
        var requestBody = BuildRequestBodyFromString(content);

        return await httpClient.PostAsync(requestUri, requestBody).ConfigureAwait(false);
    }

    protected internal override async Task<HttpResponseMessage> GetAsync(string requestUri)
    {
        return await httpClient.GetAsync(requestUri).ConfigureAwait(false);
    }

    protected internal override async Task<HttpResponseMessage> PatchAsync(string requestUri, string content)
    {
        var requestBody = BuildRequestBodyFromString(content);

        return await httpClient.PatchAsync(requestUri, requestBody).ConfigureAwait(false);
    }

    protected internal override async Task<HttpResponseMessage> PutAsync(string requestUri, string content)
    {
        var requestBody = BuildRequestBodyFromString(content);

        return await httpClient.PutAsync(requestUri, requestBody).ConfigureAwait(false);
    }

    protected internal override async Task<HttpResponseMessage> DeleteAsync(string requestUri)
    {
        return await httpClient.DeleteAsync(requestUri).ConfigureAwait(false);
    }

    /// <summary>
    /// Each body is sent as UTF-8 text with the media type application/json.
    /// </summary>
    private static StringContent BuildRequestBodyFromString(string contentString)
    {
        return new StringContent(contentString, Encoding.UTF8, new MediaTypeWithQualityHeaderValue("application/json"));
    }
}
