/*
 * Default endpoint factory. Each method builds a new endpoint group bound to the connector passed
 * in.
 */
using Gartenia.ESales.ApiConnector.Endpoints;

namespace Gartenia.ESales.ApiConnector;

public class GarteniaESalesApiEndpointFactory : IESalesApiEndpointFactory
{
    /// <summary>
    /// Nothing is cached: every call returns a distinct instance. The connector's constructor calls
    /// each method once, so each connector gets its own set of endpoints.
    /// </summary>
    public AuthenticationApi GetAuthentication(ESalesApiConnector connector) => new(connector);
    public CustomerApi GetCustomer(ESalesApiConnector connector) => new(connector);
    public AddressApi GetAddress(ESalesApiConnector connector) => new(connector);
    public OrderApi GetOrder(ESalesApiConnector connector) => new(connector);
    public CatalogApi GetCatalog(ESalesApiConnector connector) => new(connector);
    public LoggingApi GetLogging(ESalesApiConnector connector) => new(connector);
    public ConfigApi GetConfig(ESalesApiConnector connector) => new(connector);
    public ResourceApi GetResource(ESalesApiConnector connector) => new(connector);
    public TaskApi GetTask(ESalesApiConnector connector) => new(connector);
    public DisposalVerificationApi GetDisposalVerification(ESalesApiConnector connector) => new(connector);
}
