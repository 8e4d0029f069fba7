/*
 * Returns all order types through one asynchronous list call.
 */
using Gartenia.ESales.ApiConnector.Models.Catalog;

namespace Gartenia.VelroNex.Core.ESales.Api;

public interface IOrderTypeApiConnector
{
    Task<List<OrderType>> GetAll();
}
