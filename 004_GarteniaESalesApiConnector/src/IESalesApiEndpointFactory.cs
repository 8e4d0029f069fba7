using Gartenia.ESales.ApiConnector.Endpoints;

namespace Gartenia.ESales.ApiConnector;

/// <summary>
///     Provides methods for creating all endpoint objects.
/// </summary>
public interface IESalesApiEndpointFactory
{
    /// <summary>
    ///     Creates instance of Authentication class.
    /// </summary>
    /// <param name="connector">ESalesApiConnector instance.</param>
    /// <returns></returns>
    AuthenticationApi GetAuthentication(ESalesApiConnector connector);

    /// <summary>
    ///     Creates instance of Customer class.
    /// </summary>
    /// <param name="connector">ESalesApiConnector instance.</param>
    /// <returns></returns>
    CustomerApi GetCustomer(ESalesApiConnector connector);

    /// <summary>
    ///     Creates instance of CustomerAddress class
    /// </summary>
    /// <param name="connector">ESalesApiConnector instance.</param>
    /// <returns></returns>
    AddressApi GetAddress(ESalesApiConnector connector);

    /// <summary>
    /// Creates an OrderApi bound to the given connector.
    /// </summary>
    OrderApi GetOrder(ESalesApiConnector connector);

    /// <summary>
    /// The Get methods below each create the matching endpoint bound to the given connector.
    /// </summary>
    CatalogApi GetCatalog(ESalesApiConnector connector);

    LoggingApi GetLogging(ESalesApiConnector connector);

    ConfigApi GetConfig(ESalesApiConnector connector);

    /// <summary>
    /// Creates a ResourceApi bound to the given connector.
    /// </summary>
    ResourceApi GetResource(ESalesApiConnector connector);

    /// <summary>
    /// Creates a TaskApi bound to the given connector.
    /// </summary>
    TaskApi GetTask(ESalesApiConnector connector);

    /// <summary>
    /// Creates a DisposalVerificationApi bound to the given connector.
    /// </summary>
    DisposalVerificationApi GetDisposalVerification(ESalesApiConnector connector);
}
