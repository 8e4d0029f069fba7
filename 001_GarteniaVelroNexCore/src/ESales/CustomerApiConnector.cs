using Gartenia.VelroNex.Core.ESales.Api;
using Gartenia.ESales.ApiConnector;
using Gartenia.ESales.ApiConnector.Models.Customer;
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Gartenia.ESales.ApiConnector.Protocols.CustomerApi;

namespace Gartenia.VelroNex.Core.ESales
{
    /// <summary>
    /// Provides the services that handle the communication regarding customers with the Gartenia API.
    /// </summary>
    public class CustomerApiConnector : ApiConnector, ICustomerApiConnector
    { /* CustomerApiConnector */
        /// <summary>
        /// Initializes a new instance of the CustomerApiConnector. 
        /// </summary>
        /// <param name="eSalesApiConnector">
        /// An inherited GarteniaESalesApiConnector vthat comprises the various api endpoints and provides the api connection.
        /// </param>
        public CustomerApiConnector(GarteniaESalesApiConnector eSalesApiConnector) : base(eSalesApiConnector) {}


        #region ConcreteMethods

            /// <summary>
            /// Returns the customer as the portal created it, including its assigned Id.
            /// </summary>
            public async Task<Customer> Create(Customer customer)
            { /* Create */
                var response = await eSalesApiConnector.Customer.CreateCustomer(customer);

                HandleReponseMessages(response);
                
                return response.Result.Customer;
            } /* Create */

            /// <summary>
            /// Patches with the endpoint's default serialization behaviour.
            /// </summary>
            public async Task<Customer> Update(Customer customer)
            { /* Update */
                var response = await eSalesApiConnector.Customer.PatchCustomer(customer);

                HandleReponseMessages(response);
                
                return response.Result.Customer;
            } /* Update */

            /// <summary>
            /// Lets the caller choose how nulls are serialized, for example to clear fields in the
            /// portal.
            /// </summary>
            public async Task<Customer> Update(Customer customer, JsonSerializationBehavior jsonSerializerBehavior)
            { /* Update */
                var response = await eSalesApiConnector.Customer.PatchCustomer(customer, jsonSerializerBehavior);

                HandleReponseMessages(response);
                
                return response.Result.Customer;
            } /* Update */

            /// <summary>
            /// The filter is passed through unchanged; null asks for all customers.
            /// </summary>
            public async Task<List<Customer>> GetAll(string? filter = null)
            { /* GetAllCustomers */
                var response = await eSalesApiConnector.Customer.GetAllCustomers(filter);

                HandleReponseMessages(response);
                
                return response.Result.Customers;
            } /* GetAllCustomers */

            public async Task Delete(Customer customer)
            { /* Delete */
                // The customer must have an Id; a null Id throws before any request is sent.
                var response = await eSalesApiConnector.Customer.DeleteCustomerById(customer.Id!.Value);
                HandleReponseMessages(response);
            } /* Delete */

        #endregion ConcreteMethods
    } /* CustomerApiConnector */
}
