/*
 * Customer connector with an extra update overload that takes a JSON serialization behavior.
 */
using Gartenia.ESales.ApiConnector.Models.Customer;
using Gartenia.ESales.ApiConnector.Protocols.Json;

namespace Gartenia.VelroNex.Core.ESales.Api;

public interface ICustomerApiConnector : IApiConnector<Customer>
{
    Task<Customer> Update(Customer entity, JsonSerializationBehavior jsonSerializerBehavior);
}
