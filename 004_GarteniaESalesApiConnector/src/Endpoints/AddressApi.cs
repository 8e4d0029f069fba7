using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Gartenia.ESales.ApiConnector.Models.Address;
using Gartenia.ESales.ApiConnector.Protocols;
using Gartenia.ESales.ApiConnector.Protocols.AddressApi;
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Gartenia.Util;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Endpoints
{
    public class AddressApi : Endpoint
    {
        private readonly ESalesApiConnector connector;
        
        public AddressApi(ESalesApiConnector connector)
        {
            this.connector = connector;
        }

        /// <summary>
        ///     Creates an address.
        /// </summary>
        /// <param name="address">An address that the client wants to add</param>
        /// <returns>A AddressResponse object containing the result of the operation</returns>
        public async Task<AddressResponse<TAddress>> CreateAddress<TAddress>(TAddress address) where TAddress : Address
        {
            // Null properties are omitted, so unset fields are not sent on creation.
            var requestContent = JsonConvert.SerializeObject(address,
                JsonSerializationBehavior.ExcludeAllNullValues);
            
            return await PerformExceptionHandledConnectorOperation(async () =>
                await SingleAddressFromResponse<TAddress>(
                    await connector.PostAsync("address", requestContent)));
        }
        /// <summary>
        ///     Gets a collection of all addresses filtered by limit, offset and filter.
        /// </summary>
        /// <param name="filter">Filter applied to the addresses that should be in the response</param>
        /// <param name="limit">Limit on all the addresses that should be in the response</param>
        /// <param name="offset">Offset on all the addresses that should be in the response</param>
        /// <returns>A AddressCollectionResponse object containing the result of the operation</returns>
        public async Task<AddressCollectionResponse<TAddress>> GetAllAddresses<TAddress>(string? filter = default,
            int? limit = default, int? offset = default) where TAddress : Address
        {
            
            // Null when none of filter, limit or offset is given; otherwise it becomes the query
            // string, so the request is sent without a trailing "?".
            var filterLimitOffsetString = BuildFilterLimitOffsetString(filter, limit, offset);

            // Any address type other than DeliveryAddress, including the base Address, is listed
            // as a billing address.
            var addressType = typeof(TAddress) == typeof(DeliveryAddress)
                ? AddressType.Delivery
                : AddressType.Billing;
            var requestString = $"addresses/{addressType.GetStringValue()}";
            if (filterLimitOffsetString != null)
            {
                requestString += $"?{filterLimitOffsetString}";
            }
            return await PerformExceptionHandledConnectorOperation(async () =>
                await AddressCollectionFromResponse<TAddress>(
                    await connector.GetAsync(requestString)));
        }
        /// <summary>
        ///     Gets a specific address by its id.
        /// </summary>
        /// <param name="id">An id of a specific address</param>
        /// <returns>A AddressResponse object containing the result of the operation</returns>
        public async Task<AddressResponse<TAddress>> GetAddressById<TAddress>(int id) where TAddress : Address
        {
            return await PerformExceptionHandledConnectorOperation(async () =>
                await SingleAddressFromResponse<TAddress>(
                    await connector.GetAsync($"address/{id}")));
        }
        /// <summary>
        ///     Patches an address.
        /// </summary>
        /// <param name="address">An address that the client wants to patch</param>
        /// <returns>A AddressResponse object containing the result of the operation</returns>
        public async Task<AddressResponse<TAddress>> PatchAddress<TAddress>(TAddress address)
            where TAddress : Address
        {
            // Null properties are left out of the body, so only fields that are set get patched;
            // pass another behavior to send nulls explicitly and clear fields.
            return await PatchAddress(address, JsonSerializationBehavior.ExcludeAllNullValues);
        }
        /// <summary>
        ///     Patches an address.
        /// </summary>
        /// <param name="address">An address that the client wants to patch</param>
        /// <param name="jsonSerializationBehavior">Determines ommision of null values. Default excludes all null values from request.</param>
        /// <returns>A AddressResponse object containing the result of the operation</returns>
        public async Task<AddressResponse<TAddress>> PatchAddress<TAddress>(TAddress address, JsonSerializationBehavior jsonSerializationBehavior)
            where TAddress : Address
        {
            var requestContent = JsonConvert.SerializeObject(address,
                jsonSerializationBehavior);
            return await PerformExceptionHandledConnectorOperation(async () =>
                await SingleAddressFromResponse<TAddress>(
                    await connector.PatchAsync($"address/{address.Id}",
                        requestContent)));
        }
        
        /// <summary>
        ///     Deletes an address with a specific id.
        /// </summary>
        /// <param name="id">An id of a specific address</param>
        /// <returns>An ApiResponse object containing the result of the operation</returns>
        public async Task<ApiResponse> DeleteAddressById<TAddress>(int id) where TAddress : Address
        {
            return await PerformExceptionHandledConnectorOperation(async () =>
            {
                var response = await connector.DeleteAsync($"address/{id}");
                try
                {
                    return await GenericApiResponseFromResponse(response);
                }
                catch (Exception exc) when (exc is InternalServerErrorException or ServiceUnavailableException)
                {
                    throw;
                }
                catch (EndpointException exc)
                {
                    throw new AddressException(exc.Message);
                }
            });
        }

        private static async Task<AddressResponse<TAddress>> SingleAddressFromResponse<TAddress>(
            HttpResponseMessage response) where TAddress : Address
        {
            return await ParseResponse<AddressResponse<TAddress>>(response);
        }
        
        private static async Task<AddressCollectionResponse<TAddress>> AddressCollectionFromResponse<TAddress>(
            HttpResponseMessage response) where TAddress : Address
        {
            return await ParseResponse<AddressCollectionResponse<TAddress>>(response);
        }

        /// <summary>
        /// Hides the base ParseResponse for calls made from this class, so parse failures surface
        /// as AddressException.
        /// </summary>
        protected static async Task<TResponse> ParseResponse<TResponse>(HttpResponseMessage response)
        {
            // Server errors are checked first, so they are thrown before the parse step and are
            // never wrapped as AddressException.
            await ThrowExceptionOnServerError(response);
            try
            {
                // Qualified with the base type to call the inherited parser rather than this
                // method recursively.
                return await Endpoint.ParseResponse<TResponse>(response);
            }
            catch (EndpointException exc)
            {
                throw new AddressException(exc.Message);
            }
        }
    }
}
