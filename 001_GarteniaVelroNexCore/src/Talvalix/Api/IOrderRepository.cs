/*
 * Order repository with a lookup that combines a primary filter string with a second one.
 */
using Gartenia.ESales.ApiConnector.Models.Order;

namespace Gartenia.VelroNex.Core.Talvalix.Api;

public interface IOrderRepository : IRepository<Order>
{
    List<Order> GetAllMatchingWithCombinedResults(string primaryQueryFilterString, string combineWithQueryFilterString);
}
