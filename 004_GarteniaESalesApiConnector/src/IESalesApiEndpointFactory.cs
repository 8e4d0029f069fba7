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
    Gartenia.ESales.ApiConnector.Endpoints.AuthenticationApi GetAuthentication(ESalesApiConnector connector);

    /// <summary>
    ///     Creates instance of Customer class.
    /// </summary>
    /// <param name="connector">ESalesApiConnector instance.</param>
    /// <returns></returns>
    Gartenia.ESales.ApiConnector.Endpoints.CustomerApi GetCustomer(ESalesApiConnector connector);

    /// <summary>
    ///     Creates instance of CustomerAddress class
    /// </summary>
    /// <param name="connector">ESalesApiConnector instance.</param>
    /// <returns></returns>
    Gartenia.ESales.ApiConnector.Endpoints.AddressApi GetAddress(ESalesApiConnector connector);

    /// <summary>
    /// Creates an OrderApi bound to the given connector.
    /// </summary>
    Gartenia.ESales.ApiConnector.Endpoints.OrderApi GetOrder(ESalesApiConnector connector);

    /// <summary>
    /// The Get methods below each create the matching endpoint bound to the given connector.
    /// </summary>
    Gartenia.ESales.ApiConnector.Endpoints.CatalogApi GetCatalog(ESalesApiConnector connector);

    Gartenia.ESales.ApiConnector.Endpoints.LoggingApi GetLogging(ESalesApiConnector connector);

    Gartenia.ESales.ApiConnector.Endpoints.ConfigApi GetConfig(ESalesApiConnector connector);

    /// <summary>
    /// Creates a ResourceApi bound to the given connector.
    /// </summary>
    Gartenia.ESales.ApiConnector.Endpoints.ResourceApi GetResource(ESalesApiConnector connector);

    /// <summary>
    /// Creates a TaskApi bound to the given connector.
    /// </summary>
    Gartenia.ESales.ApiConnector.Endpoints.TaskApi GetTask(ESalesApiConnector connector);

    /// <summary>
    /// Creates a DisposalVerificationApi bound to the given connector.
    /// </summary>
    Gartenia.ESales.ApiConnector.Endpoints.DisposalVerificationApi GetDisposalVerification(ESalesApiConnector connector);
}
