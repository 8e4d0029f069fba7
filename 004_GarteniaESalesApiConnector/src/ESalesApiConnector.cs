/*
 * Defines the abstract connector that splits the HTTP transport from the endpoint groups.
 * Subclasses supply the five verb methods and assign the endpoint properties, which stay null
 * until they are set.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Gartenia.ESales.ApiConnector.Endpoints;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector;

public abstract class ESalesApiConnector
{
    /// <summary>
    /// These are protected internal, so any code in this assembly can send requests through them,
    /// not only subclasses. Each one returns the raw response without checking its status.
    /// </summary>
    protected internal abstract Task<HttpResponseMessage> GetAsync(string requestUri);
    protected internal abstract Task<HttpResponseMessage> PostAsync(string requestUri, string content);
    protected internal abstract Task<HttpResponseMessage> PatchAsync(string requestUri, string content);
    protected internal abstract Task<HttpResponseMessage> PutAsync(string requestUri, string content);
    protected internal abstract Task<HttpResponseMessage> DeleteAsync(string requestUri);

    /// <summary>
    /// The null-forgiving initializers only silence nullability warnings. A subclass must assign
    /// every property before the connector is used.
    /// </summary>
    public AuthenticationApi Authentication { get; protected set; } = null!;
    public CustomerApi Customer { get; protected set; } = null!;
    public AddressApi Address { get; protected set; } = null!;
    public OrderApi Order { get; protected set; } = null!;
    public CatalogApi Catalog { get; protected set; } = null!;
    public LoggingApi Logging { get; protected set; } = null!;
    public ConfigApi Config { get; protected set; } = null!;
    public ResourceApi Resource { get; protected set; } = null!;
    public TaskApi Task { get; protected set; } = null!;
    public DisposalVerificationApi DisposalVerification { get; protected set; } = null!;
}
