using System;
using System.Net.Http;
using System.Threading.Tasks;
using Gartenia.ESales.ApiConnector.Models.Customer;
using Gartenia.ESales.ApiConnector.Protocols;
using Gartenia.ESales.ApiConnector.Protocols.CustomerApi;
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Endpoints;

/// <summary>
/// Customer endpoint: parse failures become CustomerException, status faults keep their own types.
/// </summary>
public class CustomerApi: Endpoint
{
    private readonly ESalesApiConnector connector;

    public CustomerApi(ESalesApiConnector connector)
    {
        this.connector = connector;
    }

    /// <summary>
    /// Creates a customer using the specified parameters.
    /// </summary>
    /// <param name="customer">The customer instance containing the required parameters</param>
    /// <exception cref="RecoverableEndpointException">If the Gartenia server was not reachable.</exception>
    /// <exception cref="InternalServerErrorException">If the Gartenia server returned an response with the 'InternalServerError' status code.</exception>
    /// <exception cref="ServiceUnavailableException">If the Gartenia server returned an response with the 'ServiceUnavailable' status code.</exception>
    /// <exception cref="CustomerException">If the response from the Gartenia server denied / indicates that the request (or the application) was not processed successfully. (HTTP-500)</exception>
    public async Task<CustomerResponse> CreateCustomer(Customer customer)
    {
        var content = JsonConvert.SerializeObject(customer, JsonSerializationBehavior.ExcludeAllNullValues);
        return await PerformExceptionHandledConnectorOperation(async () =>
        {
            // The new customer is posted with nulls omitted, so only set fields reach the server.
            var response = await connector.PostAsync("customer", content);
            return await SingleCustomerFromResponse(response);
        });
    }

    /// <summary>
    /// Retrieves all customers, optionally filtered.
    /// </summary>
    /// <param name="filter">SQL condition</param>
    /// <param name="limit">Maximum amount of items in response</param>
    /// <param name="offset">Amount of items to skip</param>
    /// <exception cref="RecoverableEndpointException">If the Gartenia server was not reachable.</exception>
    /// <exception cref="InternalServerErrorException">If the Gartenia server returned an response with the 'InternalServerError' status code.</exception>
    /// <exception cref="ServiceUnavailableException">If the Gartenia server returned an response with the 'ServiceUnavailable' status code.</exception>
    /// <exception cref="CustomerException">If the response from the Gartenia server denied / indicates that the request (or the application) was not processed successfully. (HTTP-500)</exception>
    public async Task<CustomerCollectionResponse> GetAllCustomers(string filter = null, int? limit = null, int? offset = null)
    {
        var parameterString = BuildFilterLimitOffsetString(filter, limit, offset);
        var requestString = "customers";
        if (parameterString != null) requestString += $"?{parameterString}";

        return await PerformExceptionHandledConnectorOperation(async () =>
        {
            var response = await connector.GetAsync(requestString);
            return await CustomerCollectionFromResponse(response);
        });
    }

    /// <summary>
    /// Retrieves the customer of the specified customer ID.
    /// </summary>
    /// <exception cref="RecoverableEndpointException">If the Gartenia server was not reachable.</exception>
    /// <exception cref="InternalServerErrorException">If the Gartenia server returned an response with the 'InternalServerError' status code.</exception>
    /// <exception cref="ServiceUnavailableException">If the Gartenia server returned an response with the 'ServiceUnavailable' status code.</exception>
    /// <exception cref="CustomerException">If the response from the Gartenia server denied / indicates that the request (or the application) was not processed successfully. (HTTP-500)</exception>
    public async Task<CustomerResponse> GetCustomerById(int id)
    {
        return await PerformExceptionHandledConnectorOperation(async () =>
        {
            // A customer is fetched by "customer/{id}", while the list uses the plural
            // "customers".
            var response = await connector.GetAsync($"customer/{id}");
            return await SingleCustomerFromResponse(response);
        });
    }

    /// <summary>
    /// Retrieves the user of the specified user ID.
    /// </summary>
    /// <exception cref="RecoverableEndpointException">If the Gartenia server was not reachable.</exception>
    /// <exception cref="InternalServerErrorException">If the Gartenia server returned an response with the 'InternalServerError' status code.</exception>
    /// <exception cref="ServiceUnavailableException">If the Gartenia server returned an response with the 'ServiceUnavailable' status code.</exception>
    /// <exception cref="CustomerException">If the response from the Gartenia server denied / indicates that the request (or the application) was not processed successfully. (HTTP-500)</exception>
    public async Task<UserResponse> GetUserById(int id)
    {
        return await PerformExceptionHandledConnectorOperation<UserResponse>(async () =>
        {
            // Users are read under the customer path; failures here are also reported as
            // CustomerException.
            var response = await connector.GetAsync($"customer/user/{id}");
            return await SingleUserFromResponse(response);
        });
    }

    /// <summary>
    /// Patches the customer with matching the specified id contained in the customer instance using the specified parameters. If parameters are not specified, their current values will be kept.
    /// </summary>
    /// <param name="customer">The customer instance containing the values which are to be updated. Parameters which are not to be updated shall be null.</param>
    /// <exception cref="RecoverableEndpointException">If the Gartenia server was not reachable.</exception>
    /// <exception cref="InternalServerErrorException">If the Gartenia server returned an response with the 'InternalServerError' status code.</exception>
    /// <exception cref="ServiceUnavailableException">If the Gartenia server returned an response with the 'ServiceUnavailable' status code.</exception>
    /// <exception cref="CustomerException">If the response from the Gartenia server denied / indicates that the request (or the application) was not processed successfully. (HTTP-500)</exception>
    public async Task<CustomerResponse> PatchCustomer(Customer customer)
    {
       // Drops nulls by default, so properties left null keep their current server values.
       return await PatchCustomer(customer, JsonSerializationBehavior.ExcludeAllNullValues);
    }

    /// <summary>
    /// Patches the customer with matching the specified id contained in the customer instance using the specified parameters. If parameters are not specified, their current values will be kept.
    /// </summary>
    /// <param name="customer">The customer instance containing the values which are to be updated. Parameters which are not to be updated shall be null.</param>
    /// <param name="jsonSerializationBehavior">The JSON serialization settings to apply during serialization of the customer instance.</param>
    /// <exception cref="RecoverableEndpointException">If the Gartenia server was not reachable.</exception>
    /// <exception cref="InternalServerErrorException">If the Gartenia server returned an response with the 'InternalServerError' status code.</exception>
    /// <exception cref="ServiceUnavailableException">If the Gartenia server returned an response with the 'ServiceUnavailable' status code.</exception>
    /// <exception cref="CustomerException">If the response from the Gartenia server denied / indicates that the request (or the application) was not processed successfully. (HTTP-500)</exception>
    public async Task<CustomerResponse> PatchCustomer(Customer customer, JsonSerializationBehavior jsonSerializationBehavior)
    {
        var content = JsonConvert.SerializeObject(customer, jsonSerializationBehavior);

        return await PerformExceptionHandledConnectorOperation(async () =>
        {
            // The customer's Id selects the record to patch and must be set.
            var response = await connector.PatchAsync($"customer/{customer.Id}", content);
            return await SingleCustomerFromResponse(response);
        });
    }

    /// <summary>
    /// Deletes the customer with the specified id.
    /// </summary>
    /// <exception cref="RecoverableEndpointException">If the Gartenia server was not reachable.</exception>
    /// <exception cref="InternalServerErrorException">If the Gartenia server returned an response with the 'InternalServerError' status code.</exception>
    /// <exception cref="ServiceUnavailableException">If the Gartenia server returned an response with the 'ServiceUnavailable' status code.</exception>
    /// <exception cref="CustomerException">If the response from the Gartenia server denied / indicates that the request (or the application) was not processed successfully. (HTTP-500)</exception>
    public async Task<ApiResponse> DeleteCustomerById(int id)
    {
        return await PerformExceptionHandledConnectorOperation(async () =>
        {
            var response = await connector.DeleteAsync($"customer/{id}");
            try
            {
                return await GenericApiResponseFromResponse(response);
            }
            catch(Exception ex) when (ex is InternalServerErrorException || ex is ServiceUnavailableException)
            {
                throw;
            }
            catch (EndpointException ex)
            {
                throw new CustomerException(ex.Message);
            }
        });
    }

    private static async Task<UserResponse> SingleUserFromResponse(HttpResponseMessage response)
    {
        return await ParseResponse<UserResponse>(response);
    }

    private static async Task<CustomerResponse> SingleCustomerFromResponse(HttpResponseMessage response)
    {
        return await ParseResponse<CustomerResponse>(response);
    }

    private static async Task<CustomerCollectionResponse> CustomerCollectionFromResponse(HttpResponseMessage response)
    {
        return await ParseResponse<CustomerCollectionResponse>(response);
    }

    /// <summary>
    /// Hides the base ParseResponse so every caller in this class gets CustomerException for bad
    /// bodies.
    /// </summary>
    protected static new async Task<TResponse> ParseResponse<TResponse>(HttpResponseMessage response)
    {
        // The status check comes first so 500 and 503 are not rewrapped as CustomerException.
        await ThrowExceptionOnServerError(response);
        try
        {
            return await Endpoint.ParseResponse<TResponse>(response);
        }
        catch (EndpointException ex)
        {
            throw new CustomerException(ex.Message);
        }
    }
}
