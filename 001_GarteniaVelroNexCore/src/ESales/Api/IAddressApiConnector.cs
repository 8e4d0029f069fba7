/*
 * Extends the generic connector for address types with an update that takes a JSON serialization
 * behavior.
 */
using Gartenia.ESales.ApiConnector.Models.Address;
using Gartenia.ESales.ApiConnector.Protocols.Json;

namespace Gartenia.VelroNex.Core.ESales.Api;

public interface IAddressApiConnector<T> : IApiConnector<T> where T : Address
{
    Task<T> Update(T address, JsonSerializationBehavior jsonSerializerBehavior);
}
