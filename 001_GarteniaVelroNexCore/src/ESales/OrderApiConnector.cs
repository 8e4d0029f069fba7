/*
 * Keeps eSales orders in step with local orders through the eSales API client passed in. Create
 * sends a whole order. Update first loads the remote copy with Get, compares it with the local
 * order group by group, and sends only the patches whose local value differs, in a fixed order:
 * basic data, customer, positions through UpdateOrderPositions, then a status entry. The private
 * Is...Required helpers make these decisions. Most treat a null local value as "leave unchanged",
 * but for container and product a null local value with a remote value present means delete that
 * position. Each response goes through the inherited HandleReponseMessages before its result is
 * read.
 */
using Gartenia.VelroNex.Core.ESales.Api;
using Gartenia.ESales.ApiConnector;
using Gartenia.ESales.ApiConnector.Endpoints;
using Gartenia.ESales.ApiConnector.Models.Catalog;
using Gartenia.ESales.ApiConnector.Models.Notification;
using Gartenia.ESales.ApiConnector.Models.Order;
using Gartenia.ESales.ApiConnector.Protocols.OrderApi;
using OrderStatusCode = Gartenia.ESales.ApiConnector.Models.Order.StatusCode;
using Bulkgood = Gartenia.ESales.ApiConnector.Models.Order.Bulkgood;
using Container = Gartenia.ESales.ApiConnector.Models.Order.Container;
using OrderType = Gartenia.ESales.ApiConnector.Models.Order.OrderType;
using Wastetype = Gartenia.ESales.ApiConnector.Models.Order.Wastetype;

namespace Gartenia.VelroNex.Core.ESales;

public class OrderApiConnector(GarteniaESalesApiConnector eSalesApiConnector) 
    : ApiConnector(eSalesApiConnector), IOrderApiConnector
{
    /// <summary>
    /// Creates a new order from the Talvalix site that was synchronized with Erp
    /// </summary>
    /// <param name="order"></param>
    /// <returns></returns>
    /// <exception cref="ConnectorException"></exception>
    public async Task<Order> Create(Order order)
    {
        var response = await this.eSalesApiConnector.Order.CreateOrder(order);
        HandleReponseMessages(response);

        // The order returned is the one eSales sent back, not the argument, so any values filled
        // in by eSales come from the response.
        return response.Result.Order;
    }

    /// <summary>
    /// Updates an existing order in eSales. This method performs conditional checks for what needs to be patched. This validation
    /// is very important because eSales does not generate new tasks when an update is requested with duplicate values e.g. trying
    /// to patch an order position with the same values that already exist in eSales.
    /// </summary>
    /// <param name="order"></param>
    /// <returns></returns>
    /// <exception cref="ConnectorException"></exception>
    public async Task<Order> Update(Order order)
    {
        // An update needs the eSales id to load the remote copy and to address every patch, so the
        // exception names the order by its ErpId instead.
        if (order.Id == null)
        {
            throw new ConnectorException("Order id is not set for order with talvalix id " + order.ErpId);
        }
        int orderId = order.Id.GetValueOrDefault();

        // The remote copy is read once here, and every later comparison uses this snapshot.
        // Patches sent during this call are not reflected in it, so UpdateOrderPositions still
        // receives the pre-update eSales order.
        var eSalesOrder = await Get(orderId);
        
        if (LocalBasicOrderDataIsDifferentFromRemoteOrder(order, eSalesOrder))
        {
            var patchBasicDataResponse = await this.eSalesApiConnector.Order.PatchBasicOrderData(order);
            HandleReponseMessages(patchBasicDataResponse);
        }
        
        // The customer is patched only when the local order names one (CustomerId not null) and it
        // differs; a null local CustomerId never clears the remote customer.
        if (OrderCustomerChangeIsRequired(order, eSalesOrder))
        {
            OrderResponse patchCustomerResponse = await this.eSalesApiConnector.Order.PatchCustomer(order);
            HandleReponseMessages(patchCustomerResponse);
        }

        // Positions are patched after basic data and customer and before the status entry.
        await UpdateOrderPositions(eSalesOrder, order);

        // A status entry is appended only when the latest local status differs from the latest
        // remote one; this adds to the eSales history rather than replacing it.
        if (LocalOrderStatusIsDifferentFromRemoteOrderStatus(order, eSalesOrder))
        {
            StatusResponse response = await this.eSalesApiConnector.Order.AddStatusToHistory(
                order.Id.Value,
                order.GetLatestHistoryStatus());
            HandleReponseMessages(response);
        }

        // The order is reloaded instead of returning eSalesOrder or the argument, so the result
        // carries the state after all patches above. If nothing differed, no patch is sent and
        // this just returns the current remote order.
        OrderResponse orderResponse = await this.eSalesApiConnector.Order.GetOrderById(orderId);
        HandleReponseMessages(orderResponse);

        return orderResponse.Result.Order;
    }

    /// <summary>
    /// Parameter order is remote first, local second, while the helpers take local first. Each
    /// patch is sent against remoteOrder with the local value as the new content. Each position is
    /// decided on its own, so one call can patch some positions and delete others.
    /// </summary>
    private async Task UpdateOrderPositions(Order remoteOrder, Order localOrder) 
    {
        if (OrderTypePatchIsRequired(localOrder.OrderType, remoteOrder.OrderType))
        {
            var patchOrderTypeResponse = await this.eSalesApiConnector.Order.PatchOrderType(
                    remoteOrder,
                    localOrder.OrderType
                );
            HandleReponseMessages(patchOrderTypeResponse);
        }                       

        // A null local address reaches the helper and means no patch. There is no delete branch
        // for the address, so removing it locally leaves the remote one in place.
        if (DeliveryAddressPatchIsRequired(localOrder.DeliveryAddress!, remoteOrder.DeliveryAddress!))
        {
            OrderResponse patchDeliveryAddressResponse = await this.eSalesApiConnector.Order.PatchDeliveryAddress(
                remoteOrder,
                localOrder.DeliveryAddress!
            );
            HandleReponseMessages(patchDeliveryAddressResponse);
        }

        // Patch and delete are exclusive. A non-null local container that differs is patched; only
        // a null local container with a remote one present deletes the remote "container"
        // position. Both null, or equal, does nothing.
        if (ContainerPatchIsRequired(localOrder.Container!, remoteOrder.Container!))
        {
            var patchContainerResponse = await this.eSalesApiConnector.Order.PatchContainer(
                    remoteOrder,
                    localOrder.Container!
                );
            HandleReponseMessages(patchContainerResponse);
        } 
        else if (ContainerDeleteIsRequired(localOrder.Container!, remoteOrder.Container!)) 
        {
            var deleteResponse = await this.eSalesApiConnector.Order.DeletePositionByType(
                remoteOrder, 
                "container");
            HandleReponseMessages(deleteResponse);
        }

        if (ProductPatchIsRequired(localOrder.Product!, remoteOrder.Product!))
        {
            // Every product that is not a bulk good is sent as a waste type; the cast fails at run
            // time if the object is neither.
            if (localOrder.Product!.Type != ItemType.Bulkgood)
            {
                var wastetypePatchResponse = await this.eSalesApiConnector.Order.PatchProduct(
                    order: remoteOrder,
                    (Wastetype)localOrder.Product!
                    );
                HandleReponseMessages(wastetypePatchResponse);
            }
            else 
            {
                var bulkgoodPatchResponse = await this.eSalesApiConnector.Order.PatchProduct(
                    order: remoteOrder,
                    (Bulkgood)localOrder.Product!
                    );
                HandleReponseMessages(bulkgoodPatchResponse);
            }                
        } 
        else if (ProductDeleteIsRequired(localOrder.Product!, remoteOrder.Product!))
        {
            var deleteResponse = await this.eSalesApiConnector.Order.DeletePositionByType(
                    remoteOrder, 
                    "product");
            HandleReponseMessages(deleteResponse);
        }

        // Delivery date and time follow the address rule: null locally means leave as is, never
        // delete.
        if (DeliveryDatetimePatchIsRequired(localOrder.DeliveryDateTime, remoteOrder.DeliveryDateTime))
        {
            var patchDeliveryDateTimeResponse = await this.eSalesApiConnector.Order.PatchDeliveryDateTime(
                remoteOrder,
                localOrder.DeliveryDateTime!
            );
            HandleReponseMessages(patchDeliveryDateTimeResponse);
        }
    }

    /// <summary>
    /// Gets all orders from the Talvalix site that were synchronized with Erp
    /// </summary>
    /// <param name="filter"></param>
    /// <returns></returns>
    public async Task<List<Order>> GetAll(string? filter = null)
    {
        var orderStubsResponse = await this.eSalesApiConnector.Order.GetAllOrderStubs(filter);
        HandleReponseMessages(orderStubsResponse);
        
        // Each stub becomes a partial Order holding only Id, ErpId, SecondErpId and a one-entry
        // status history with the stub's status. All other fields stay at their defaults, so
        // callers needing positions or the customer must load the order with Get. An empty stub
        // list gives an empty list.
        List<Order> orders = [];
        foreach (OrderStub os in orderStubsResponse.Result.Orders) 
        {
            Order order = new()
            {
                Id = os.Id,
                ErpId = os.ErpId,
                SecondErpId = os.SecondErpId,
                StatusHistory = 
                [
                    new HistoryStatus()
                    {
                        Code = os.Status
                    }
                ]
            };            
            orders.Add(order);
        }

        return orders;
    }

    /// <summary>
    /// Gets an order from eSales by id
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<Order> Get(int id)
    {
        var response = await this.eSalesApiConnector.Order.GetOrderById(id);
        HandleReponseMessages(response);

        return response.Result.Order;
    }

    /// <summary>
    /// Deletes an order from eSales
    /// </summary>
    /// <param name="order"></param>
    /// <returns></returns>
    public async Task Delete(Order order)
    {
        // Id!.Value throws InvalidOperationException when the order has no id, before any request
        // is made.
        var response = await this.eSalesApiConnector.Order.DeleteOrderById(order.Id!.Value);      
        HandleReponseMessages(response);
    }

    /// <summary>
    /// Sets the order status in eSales for an order specified by id.
    /// </summary>
    /// <param name="id"></param>
    /// <param name="statusCode"></param>
    /// <param name="comment"></param>
    /// <param name="notificationUserGroups"></param>    
    public async Task SetOrderStatus(
        int id, 
        OrderStatusCode statusCode, 
        string? comment = null, 
        List<NotificationUserGroup>? notificationUserGroups = null)
    {
        // A null notificationUserGroups becomes an empty list, so the status entry always carries
        // a list; the entry is appended to the order's history in eSales.
        var historyStatus = new HistoryStatus()
        {
            Code = statusCode,
            Comment = comment,
            NotificationUserGroups = notificationUserGroups ?? []            
        };
        var response = await this.eSalesApiConnector.Order.AddStatusToHistory(id, historyStatus);
        HandleReponseMessages(response);
    }

    /// <summary>
    /// Covers the five fields that PatchBasicOrderData sends together; any single difference
    /// triggers the patch. Here a local null that differs from a remote value is also sent, unlike
    /// the position helpers below, which skip null local values.
    /// </summary>
    private static bool LocalBasicOrderDataIsDifferentFromRemoteOrder(Order localOrder, Order remoteOrder)
    {
        return localOrder.CustomerNote != remoteOrder.CustomerNote ||
            localOrder.ErpId != remoteOrder.ErpId ||
            localOrder.SecondErpId != remoteOrder.SecondErpId ||
            localOrder.CommissionedBy != remoteOrder.CommissionedBy ||
            localOrder.Reference != remoteOrder.Reference;
    }

    private static bool OrderCustomerChangeIsRequired(Order localOrder, Order remoteOrder) 
    {
        return localOrder.CustomerId != null &&
            localOrder.CustomerId != remoteOrder.CustomerId;
    }

    /// <summary>
    /// The helpers below share one pattern: patch when the local value is set and differs from the
    /// remote one by the type's != operator. A null local value never triggers a patch. For
    /// example, local container set and remote null gives a patch; local null and remote set gives
    /// no patch, but ContainerDeleteIsRequired returns true.
    /// </summary>
    private static bool OrderTypePatchIsRequired(OrderType localOrderType, OrderType remoteOrderType)
    {
        return localOrderType != null &&
            localOrderType != remoteOrderType;
    }

    private static bool DeliveryAddressPatchIsRequired(DeliveryAddress localAddress, DeliveryAddress remoteAddress)
    {
        return localAddress != null &&
            localAddress != remoteAddress;
    }

    private static bool ContainerPatchIsRequired(Container localContainer, Container remoteContainer)
    {
        return localContainer != null &&
            localContainer != remoteContainer;
    }

    private static bool ContainerDeleteIsRequired(Container localContainer, Container remoteContainer)
    {
        return localContainer == null && remoteContainer != null;
    }

    private static bool DeliveryDatetimePatchIsRequired(DeliveryDateTime localDateTime, DeliveryDateTime remoteDateTime)
    {
        return localDateTime != null &&
            localDateTime != remoteDateTime;
    }

    private static bool ProductPatchIsRequired(Product localProduct, Product remoteProduct)
    {
        return localProduct != null &&
            localProduct != remoteProduct;
    }

    private static bool ProductDeleteIsRequired(Product localProduct, Product remoteProduct)
    {
        return localProduct == null && remoteProduct != null;
    }

    /// <summary>
    /// Returns false when the local StatusHistory is null; otherwise it compares the latest entries
    /// with Equals. If the local latest code differs from the remote latest, this returns true and
    /// Update appends the local latest entry.
    /// </summary>
    private static bool LocalOrderStatusIsDifferentFromRemoteOrderStatus(Order localOrder, Order remoteOrder)
    {
        return localOrder.StatusHistory != null && 
            !localOrder.GetLatestHistoryStatus().Equals(remoteOrder.GetLatestHistoryStatus());
    }    
}
