using Gartenia.ESales.ApiConnector.Models.Order;

namespace Gartenia.VelroNex.Core.Talvalix.Api;

/// <summary>
/// The ERP repository for order requests, typed on the portal's Order model.
/// </summary>
public interface IOrderRequestRepository : IRepository<Order>
{
}
