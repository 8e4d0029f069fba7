/*
 * Order connector that adds lookup by numeric id and a status change with an optional comment and
 * notification groups.
 */
using Gartenia.ESales.ApiConnector.Models.Notification;
using Gartenia.ESales.ApiConnector.Models.Order;

namespace Gartenia.VelroNex.Core.ESales.Api;

public interface IOrderApiConnector : IApiConnector<Order>
{
    Task<Order> Get(int id);
    Task SetOrderStatus(int id, StatusCode statusCode, string comment = null, List<NotificationUserGroup> notificationUserGroups = null);
}
