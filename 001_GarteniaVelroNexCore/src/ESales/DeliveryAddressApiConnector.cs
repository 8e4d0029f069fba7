using Gartenia.VelroNex.Core.ESales.Api;
using Gartenia.ESales.ApiConnector;
using Gartenia.ESales.ApiConnector.Models.Address;
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Gartenia.ESales.ApiConnector.Protocols.AddressApi;

namespace Gartenia.VelroNex.Core.ESales
{
    /// <summary>
    /// Provides the services that handle the communication regarding delivery addresses with the Gartenia API.
    /// </summary>
    public class DeliveryAddressApiConnector : ApiConnector, IAddressApiConnector<DeliveryAddress>
    { /* DeliveryAddressApiConnector */
        /// <summary>
        /// Initializes a new instance of the DeliveryAddressApiConnector. 
        /// </summary>
        /// <param name="eSalesApiConnector">
        /// An inherited GarteniaESalesApiConnector vthat comprises the various api endpoints and provides the api connection.
        /// </param>
        public DeliveryAddressApiConnector(GarteniaESalesApiConnector eSalesApiConnector) : base(eSalesApiConnector) {}


        #region ConcreteMethods
        
            /// <summary>
            /// Returns the address as the portal created it, including its assigned Id.
            /// </summary>
            public async Task<DeliveryAddress> Create(DeliveryAddress address)
            { /* Create */
                var response = await eSalesApiConnector.Address.CreateAddress(address);

                HandleReponseMessages(response);

                return response.Result.Address;
            } /* Create */

            /// <summary>
            /// By default null values are left out, so the patch never clears fields in the portal.
            /// </summary>
            public async Task<DeliveryAddress> Update(DeliveryAddress address)
                => await Update(address, JsonSerializationBehavior.ExcludeAllNullValues);

            /// <summary>
            /// Lets the caller choose null handling, for example to send nulls and clear fields
            /// explicitly.
            /// </summary>
            public async Task<DeliveryAddress> Update(DeliveryAddress address,
                JsonSerializationBehavior jsonSerializerBehavior)
            { /* Update */
                var response = await eSalesApiConnector.Address.PatchAddress(address, jsonSerializerBehavior);

                HandleReponseMessages(response);
                
                return response.Result.Address;
            } /* Update */
            
            /// <summary>
            /// The filter is passed through unchanged; null asks for all delivery addresses.
            /// </summary>
            public async Task<List<DeliveryAddress>> GetAll(string? filter = null)
            { /* GetAll */
                var response = await eSalesApiConnector.Address.GetAllAddresses<DeliveryAddress>(filter);

                HandleReponseMessages(response);
                
                return response.Result.Addresses;
            } /* GetAll */

            public async Task Delete(DeliveryAddress address)
            { /* Delete */
                // The address must have an Id; a null Id throws before any request is sent.
                var response = await eSalesApiConnector.Address.DeleteAddressById<DeliveryAddress>(address.Id!.Value);
                HandleReponseMessages(response);
            } /* Delete */

        #endregion ConcreteMethods
    } /* DeliveryAddressApiConnector */
}
