/*
 * Wraps the order endpoints of the remote API. Each public method builds a request path and, where
 * needed, a JSON body, sends it through the shared connector inside the inherited
 * PerformExceptionHandledConnectorOperation, and parses the reply into a typed response. Patch
 * methods build a fresh Order holding only the fields being changed, while the target order's Id
 * goes into the path. Replies to non-delete calls pass through this class's ParseResponse, which
 * checks for server errors first and then rewraps any EndpointException from parsing as
 * OrderException. Delete methods apply the same rewrapping themselves around
 * GenericApiResponseFromResponse.
 */
using Gartenia.ESales.ApiConnector.Models.Order;
using Gartenia.ESales.ApiConnector.Protocols;
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Gartenia.ESales.ApiConnector.Protocols.OrderApi;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;

namespace Gartenia.ESales.ApiConnector.Endpoints
{
    /// <summary>
    ///     Provides method to transmit with the order API
    /// </summary>
    public class OrderApi : Endpoint
    {
        /// <summary>
        /// Connector supplied at construction; every request in this class goes through it, and the
        /// field is never reassigned.
        /// </summary>
        private readonly ESalesApiConnector connector;

        /// <summary>
        ///     Constructor for OrderApi
        /// </summary>
        /// <param name="connector">ESalesApiConnector instance</param>
        public OrderApi(ESalesApiConnector connector)
        {
            this.connector = connector;
        }

        /// <summary>
        ///     Create an order
        /// </summary>
        /// <param name="order">Order to create</param>
        /// <returns></returns>
        public async Task<OrderResponse> CreateOrder(Order order)
        {
            // The body is serialized before the guarded operation starts, so a serialization
            // failure is thrown directly and does not pass through
            // PerformExceptionHandledConnectorOperation.
            string content = JsonConvert.SerializeObject(order, JsonSerializationBehavior.ExcludeAllNullValues);

            // Sending the POST and parsing the reply both happen inside the lambda, so errors from
            // either step reach the inherited wrapper.
            return await PerformExceptionHandledConnectorOperation(async () =>
            {
                return await SingleOrderFromResponse(await connector.PostAsync("order", content));
            });
        }

        public async Task<OrderStubCollectionResponse> GetAllOrderStubs( string? filter = null, int? limit = null, int? offset = null) 
        {
            // The inherited helper combines the three optional values; its result decides whether
            // a query string is added.
            string filterLimitOffsetString = BuildFilterLimitOffsetString(filter, limit, offset);

            string requestString = "orders";
            // A query is appended only when the helper returns a string. For a returned s the path
            // becomes "orders?" + s; with null it stays "orders".
            if (filterLimitOffsetString != null)
            {
                requestString += "?" + filterLimitOffsetString;
            }
            return await PerformExceptionHandledConnectorOperation(async () =>
            {
                return await OrderStubCollectionFromResponse(await connector.GetAsync(requestString));
            });
        }

        /// <summary>
        ///     Get order by ID.
        /// </summary>
        /// <param name="id">ID of requested order</param>
        /// <returns></returns>
        public async Task<OrderResponse> GetOrderById(int id)
        {
            return await PerformExceptionHandledConnectorOperation(async () =>
            {
                // The numeric ID is appended to "order/", so id 42 requests "order/42".
                return await SingleOrderFromResponse(await connector.GetAsync("order/" + id.ToString()));
            });
        }

        public async Task<OrderResponse> PatchBasicOrderData(Order order)
        {
            // A fresh Order receives only these five fields from the argument, and every other
            // property keeps its default. The Id is not copied because it travels in the path
            // instead.
            Order content = new Order()
            {
                ErpId = order.ErpId,
                SecondErpId = order.SecondErpId,
                CustomerNote = order.CustomerNote,
                CommissionedBy = order.CommissionedBy,
                Reference = order.Reference
            };

            // This serializer does not use ExcludeAllNullValues. It uses a resolver that is given
            // three of the five copied property names; ErpId and SecondErpId are not among them.
            JsonSerializationBehavior serializationBehavior = new JsonSerializationBehavior
            {
                ContractResolver = new NullValueInclusionContractResolver(
                    "CustomerNote",
                    "CommissionedBy",
                    "Reference"
                )
            };

            string patchJson = JsonConvert.SerializeObject(content, serializationBehavior);

            return await PerformExceptionHandledConnectorOperation(async () =>
            {
                // order.Id selects the target in the path, so Id 7 patches "order/7".
                return await SingleOrderFromResponse(await connector.PatchAsync("order/" + order.Id.ToString(), patchJson));
            });
        }

        public async Task<OrderResponse> PatchCustomer(Order order)
        {
            // Only CustomerId is copied, so the body carries the customer change alone, serialized
            // with ExcludeAllNullValues.
            Order content = new Order()
            {
                CustomerId = order.CustomerId
            };
            string patchJson = JsonConvert.SerializeObject(content, JsonSerializationBehavior.ExcludeAllNullValues);

            return await PerformExceptionHandledConnectorOperation(async () =>
            {
                return await SingleOrderFromResponse(await connector.PatchAsync("order/" + order.Id.ToString(), patchJson));
            });
        }

        public async Task<OrderResponse> PatchDeliveryAddress(Order order, DeliveryAddress newAddress)
        {
            // The new address is sent under DeliveryAddress in an otherwise empty Order; the
            // caller's order contributes only its Id to the path.
            var content = new Order()
            {
                DeliveryAddress = newAddress
            };

            // For this body the resolver receives the names Firstname, Lastname and Telephone.
            JsonSerializationBehavior serializationBehavior = new JsonSerializationBehavior
            {
                ContractResolver = new NullValueInclusionContractResolver(
                    "Firstname",
                    "Lastname",
                    "Telephone"
                )
            };

            string patchJson = JsonConvert.SerializeObject(content, serializationBehavior);

            return await PerformExceptionHandledConnectorOperation(async () =>
            {
                return await SingleOrderFromResponse(await connector.PatchAsync("order/" + order.Id, patchJson));
            });
        }

        public async Task<OrderResponse> PatchContainer(Order order, Container newContainer)
        {
            // This follows the address patch: only Container is set on the new Order, and the
            // resolver receives the single name Note.
            Order content = new Order()
            {
                Container = newContainer
            };

            JsonSerializationBehavior serializationBehavior = new JsonSerializationBehavior
            {
                ContractResolver = new NullValueInclusionContractResolver(
                    "Note"
                )
            };
            string patchJson = JsonConvert.SerializeObject(content, serializationBehavior);

            return await PerformExceptionHandledConnectorOperation(async () =>
            {
                return await SingleOrderFromResponse(await connector.PatchAsync("order/" + order.Id, patchJson));
            });
        }

        /// <summary>
        /// This overload and the Wastetype overload below both assign to Product and send the same
        /// shape of body. Both pass Amount and ConfirmedAmount to the resolver.
        /// </summary>
        public async Task<OrderResponse> PatchProduct(Order order, Bulkgood newBulkgood)
        {
            Order content = new Order()
            {
                Product = newBulkgood
            };

            JsonSerializationBehavior serializationBehavior = new JsonSerializationBehavior
            {
                ContractResolver = new NullValueInclusionContractResolver(
                    "Amount",
                    "ConfirmedAmount"
                )
            };
            string patchJson = JsonConvert.SerializeObject(content, serializationBehavior);

            return await PerformExceptionHandledConnectorOperation(async () =>
            {
                return await SingleOrderFromResponse(await connector.PatchAsync("order/" + order.Id, patchJson));
            });
        }

        /// <summary>
        /// This overload is identical to the Bulkgood overload apart from the type assigned to
        /// Product.
        /// </summary>
        public async Task<OrderResponse> PatchProduct(Order order, Wastetype newWastetype)
        {
            Order content = new Order()
            {
                Product = newWastetype
            };

            JsonSerializationBehavior serializationBehavior = new JsonSerializationBehavior
            {
                ContractResolver = new NullValueInclusionContractResolver(
                    "Amount",
                    "ConfirmedAmount"
                )
            };
            string patchJson = JsonConvert.SerializeObject(content, serializationBehavior);

            return await PerformExceptionHandledConnectorOperation(async () =>
            {
                return await SingleOrderFromResponse(await connector.PatchAsync("order/" + order.Id, patchJson));
            });
        }

        public async Task<OrderResponse> PatchOrderType(Order order, OrderType newOrderType)
        {

            Order content = new Order()
            {
                OrderType = newOrderType
            };

            // Unlike the other patch methods, this one builds the resolver with no property names.
            JsonSerializationBehavior serializationBehavior = new JsonSerializationBehavior
            {
                ContractResolver = new NullValueInclusionContractResolver()
            };

            string patchJson = JsonConvert.SerializeObject(content, serializationBehavior);

            return await PerformExceptionHandledConnectorOperation(async () =>
            {
                return await SingleOrderFromResponse(await connector.PatchAsync("order/" + order.Id, patchJson));
            });
        }

        public async Task<OrderResponse> PatchDeliveryDateTime(Order order, DeliveryDateTime newDateTime)
        {
            var content = new Order()
            {
                DeliveryDateTime = newDateTime
            };
            // Only DeliveryDateTime is set, and the body is serialized with ExcludeAllNullValues,
            // as in PatchCustomer.
            string patchJson = JsonConvert.SerializeObject(content, JsonSerializationBehavior.ExcludeAllNullValues);

            return await PerformExceptionHandledConnectorOperation(async () =>
            {
                return await SingleOrderFromResponse(await connector.PatchAsync("order/" + order.Id, patchJson));
            });
        }

        /// <summary>
        ///     Get history of an order by order ID
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public async Task<StatusHistoryResponse> GetOrderStatusHistory(int orderId)
        {
            return await PerformExceptionHandledConnectorOperation(async () =>
            {

                // The path has the form "order/{orderId}/history", so orderId 5 requests
                // "order/5/history".
                return await StatusHistoryFromResponse(await connector.GetAsync("order/" + orderId.ToString() + "/history"));
            });
        }

        /// <summary>
        ///     Get all available status
        /// </summary>
        /// <returns></returns>
        public async Task<StatusListResponse> GetAvailableStatusList()
        {
            return await PerformExceptionHandledConnectorOperation(async () =>
            {

                // The path keeps its trailing slash as "status-list/".
                return await StatusListFromResponse(await connector.GetAsync("status-list/"));
            });
        }

        public async Task<StatusResponse> AddStatusToHistory(int orderId, HistoryStatus newStatus)
        {
            // The status is wrapped in a StatusEnvelope before serializing, so the body is the
            // envelope's JSON and not the bare status.
            StatusEnvelope<HistoryStatus> content = new StatusEnvelope<HistoryStatus>(newStatus);

            string newStatusHistoryEntry = JsonConvert.SerializeObject(content, JsonSerializationBehavior.ExcludeAllNullValues);

            return await PerformExceptionHandledConnectorOperation(async () =>
            {

                // The body is posted to "order/{orderId}/status", and the reply is parsed as a
                // single StatusResponse.
                return await SingleStatusFromResponse(await connector.PostAsync("order/" + orderId.ToString() + "/status", newStatusHistoryEntry));
            });
        }

        /// <summary>
        ///     Delete an order by id
        /// </summary>
        /// <param name="id">ID of order to be deleted</param>
        /// <returns></returns>
        public async Task<ApiResponse> DeleteOrderById(int id)
        {
            return await PerformExceptionHandledConnectorOperation(async () =>
            {
                // This reply goes to the inherited GenericApiResponseFromResponse instead of this
                // class's ParseResponse, so the error translation is written out here.
                HttpResponseMessage response = await connector.DeleteAsync("order/" + id.ToString());
                // The order of the catch clauses matters. The two server-error types are rethrown
                // unchanged. C# requires them ahead of the EndpointException clause, because
                // ServiceUnavailableException derives from EndpointException. Any other
                // EndpointException becomes an OrderException.
                try
                {
                    return await GenericApiResponseFromResponse(response);
                }
                catch (InternalServerErrorException) { throw; }
                catch (ServiceUnavailableException) { throw; }
                catch (EndpointException e)
                {
                    // Only the message is passed on; the original exception object is not attached
                    // to the new one.
                    throw new OrderException(e.Message);
                }
            });
        }

        /// <summary>
        ///     Delete a position of an order by type
        /// </summary>
        /// <param name="order">Order the position is to be deleted from</param>
        /// <param name="positionType">Position to be deleted</param>
        /// <returns></returns>
        public async Task<ApiResponse> DeletePositionByType(Order order, string positionType)
        {
            return await PerformExceptionHandledConnectorOperation(async () =>
            {
                // Order Id 3 and positionType "container" give the path
                // "order/3/position/container". The error translation matches DeleteOrderById.
                HttpResponseMessage response = await connector.DeleteAsync("order/" + order.Id + "/position/" + positionType);
                try
                {
                    return await GenericApiResponseFromResponse(response);
                }
                catch (InternalServerErrorException) { throw; }
                catch (ServiceUnavailableException) { throw; }
                catch (EndpointException e)
                {
                    throw new OrderException(e.Message);
                }
            });
        }

        /// <summary>
        /// This and the following helpers only fix TResponse for each reply shape. Their
        /// unqualified ParseResponse calls resolve to this class's version, not Endpoint's.
        /// </summary>
        private static async Task<OrderResponse> SingleOrderFromResponse(HttpResponseMessage response)
        {
            return await ParseResponse<OrderResponse>(response);
        }

        private static async Task<OrderStubCollectionResponse> OrderStubCollectionFromResponse(HttpResponseMessage response)
        {
            return await ParseResponse<OrderStubCollectionResponse>(response);
        }

        private static async Task<StatusHistoryResponse> StatusHistoryFromResponse(HttpResponseMessage response)
        {
            return await ParseResponse<StatusHistoryResponse>(response);
        }

        private static async Task<StatusListResponse> StatusListFromResponse(HttpResponseMessage response)
        {
            return await ParseResponse<StatusListResponse>(response);
        }


        private static async Task<StatusResponse> SingleStatusFromResponse(HttpResponseMessage response)
        {
            return await ParseResponse<StatusResponse>(response);
        }


        /// <summary>
        /// Hides the inherited ParseResponse with a version that adds order-specific error
        /// translation.
        /// </summary>
        protected static async Task<TResponse> ParseResponse<TResponse>(HttpResponseMessage response)
        {
            // The server-error check runs outside the try, so exceptions it throws keep their type
            // and are not turned into OrderException.
            await ThrowExceptionOnServerError(response);
            try
            {
                // The base parser is named explicitly; an unqualified call here would call this
                // method again.
                return await Endpoint.ParseResponse<TResponse>(response);
            }
            catch (EndpointException e)
            {
                // Parsing failures reach callers as OrderException, carrying the message only.
                throw new OrderException(e.Message);
            }
        }
    }
}
