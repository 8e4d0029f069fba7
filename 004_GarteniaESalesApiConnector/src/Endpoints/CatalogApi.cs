using System;
using System.Net.Http;
using System.Threading.Tasks;
using Gartenia.ESales.ApiConnector.Models.Catalog;
using Gartenia.ESales.ApiConnector.Protocols;
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Newtonsoft.Json;
using Gartenia.ESales.ApiConnector.Protocols.CatalogApi;

namespace Gartenia.ESales.ApiConnector.Endpoints;

/// <summary>
/// Catalog endpoint: every public call runs through PerformExceptionHandledConnectorOperation, so
/// transport failures surface as RecoverableEndpointException and server status faults as
/// InternalServerErrorException or ServiceUnavailableException.
/// </summary>
public class CatalogApi: Endpoint
{
    private readonly ESalesApiConnector connector;

    public CatalogApi(ESalesApiConnector connector)
    {
        this.connector = connector;
    }

    /// <summary>
    /// Retrieves all avaliable Catalog-Items, optionally filtered.
    /// </summary>
    /// <param name="filter">SQL condition</param>
    /// <param name="limit">Maximum amount of items in response</param>
    /// <param name="offset">Amount of items to skip</param>
    /// <typeparam name="TItem">The Type of the Response items, e.g. 'Container', 'Wastetype'</typeparam>
    /// <returns>An instance of the 'ItemCollectionResponse', containing a list of 'Item's (or derived 'Item' subclasses) and the total count of these items.</returns>
    /// <exception cref="RecoverableEndpointException">If the Gartenia server was not reachable.</exception>
    /// <exception cref="InternalServerErrorException">If the Gartenia server returned an response with the 'InternalServerError' status code.</exception>
    /// <exception cref="ServiceUnavailableException">If the Gartenia server returned an response with the 'ServiceUnavailable' status code.</exception>
    /// <exception cref="CatalogException">If the response from the Gartenia server denied / indicates that the request (or the application) was not processed successfully. (HTTP-500)</exception>
    public async Task<ItemCollectionResponse<TItem>> GetAllItems<TItem>(string filter=null, int? limit=null, int? offset=null) where TItem: Item
    {
        // Returns null when no filter, limit or offset is given, so the request path then carries
        // no query string at all.
        var parameterString = BuildFilterLimitOffsetString(filter, limit, offset);
        // Any Item subtype other than Container, Wastetype or Bulkgood leaves the type segment
        // empty, giving the path "catalog-items/" with a trailing slash.
        var type = "";
        if(typeof(TItem) == typeof(Container)){ type = ItemType.Container.GetStringValue(); }
        else if(typeof(TItem) == typeof(Wastetype)){ type = ItemType.Wastetype.GetStringValue(); }
        else if(typeof(TItem) == typeof(Bulkgood)){ type = ItemType.Bulkgood.GetStringValue(); }
        var requestString = $"catalog-items/{type}";
        // The filter is URL-encoded by the query builder, so SQL text with spaces or quotes can be
        // passed as is.
        if (parameterString != null) requestString += $"?{parameterString}";

        // The request and the parsing both run inside the wrapper, so a transport error during
        // either step is translated the same way.
        return await PerformExceptionHandledConnectorOperation(async () =>
        {
            var response = await connector.GetAsync(requestString);
            return await ItemCollectionFromResponse<TItem>(response);
        });
    }

    /// <summary>
    /// Retrieves all avaliable Catalog-Units, optionally filtered.
    /// </summary>
    /// <param name="filter">SQL condition</param>
    /// <param name="limit">Maximum amount of items in response</param>
    /// <param name="offset">Amount of items to skip</param>
    /// <returns>An instance of the 'UnitCollectionResponse', containing a list of 'Unit's and the total count of these items.</returns>
    /// <exception cref="RecoverableEndpointException">If the Gartenia server was not reachable.</exception>
    /// <exception cref="InternalServerErrorException">If the Gartenia server returned an response with the 'InternalServerError' status code.</exception>
    /// <exception cref="ServiceUnavailableException">If the Gartenia server returned an response with the 'ServiceUnavailable' status code.</exception>
    /// <exception cref="CatalogException">If the response from the Gartenia server denied / indicates that the request (or the application) was not processed successfully. (HTTP-500)</exception>
    public async Task<UnitCollectionResponse> GetAllUnits(string filter=null, int? limit=null, int? offset=null)
    {
        var parameterString = BuildFilterLimitOffsetString(filter, limit, offset);
        var requestString = "catalog-units";
        if (parameterString != null) requestString += $"?{parameterString}";

        return await PerformExceptionHandledConnectorOperation(async () =>
        {
            var response = await connector.GetAsync(requestString);
            return await UnitCollectionFromResponse(response);
        });
    }

    /// <summary>
    /// Retrieves all avaliable Catalog-Ordertypes, optionally filtered.
    /// </summary>
    /// <param name="filter">SQL condition</param>
    /// <param name="limit">Maximum amount of items in response</param>
    /// <param name="offset">Amount of items to skip</param>
    /// <returns>An instance of the 'OrderTypeCollectionResponse', containing a list of 'OrderType's and the total count of these items.</returns>
    /// <exception cref="RecoverableEndpointException">If the Gartenia server was not reachable.</exception>
    /// <exception cref="InternalServerErrorException">If the Gartenia server returned an response with the 'InternalServerError' status code.</exception>
    /// <exception cref="ServiceUnavailableException">If the Gartenia server returned an response with the 'ServiceUnavailable' status code.</exception>
    /// <exception cref="CatalogException">If the response from the Gartenia server denied / indicates that the request (or the application) was not processed successfully. (HTTP-500)</exception>
    public async Task<OrderTypeCollectionResponse> GetAllOrderTypes(string filter=null, int? limit=null, int? offset=null)
    {
        var parameterString = BuildFilterLimitOffsetString(filter, limit, offset);
        var requestString = "catalog-ordertypes";
        if (parameterString != null) requestString += $"?{parameterString}";

        return await PerformExceptionHandledConnectorOperation(async () =>
        {
            var response = await connector.GetAsync(requestString);
            return await OrderTypeCollectionFromResponse(response);
        });
    }

    /// <summary>
    /// Retrieves the item of the specified Item ID.
    /// </summary>
    /// <param name="id">The ID of the item to retrieve</param>
    /// <typeparam name="TItem">The Type of the Response items, e.g. 'Container', 'Wastetype'</typeparam>
    /// <returns>An instance of the 'ItemResponse', containing an 'Item' (or derived 'Item' subclass).</returns>
    /// <exception cref="RecoverableEndpointException">If the Gartenia server was not reachable.</exception>
    /// <exception cref="InternalServerErrorException">If the Gartenia server returned an response with the 'InternalServerError' status code.</exception>
    /// <exception cref="ServiceUnavailableException">If the Gartenia server returned an response with the 'ServiceUnavailable' status code.</exception>
    /// <exception cref="CatalogException">If the response from the Gartenia server denied / indicates that the request (or the application) was not processed successfully. (HTTP-500)</exception>
    public async Task<ItemResponse<TItem>> GetItemById<TItem>(int id) where TItem: Item
    {
        // The same "catalog-item" resource that create, patch and delete use.
        return await PerformExceptionHandledConnectorOperation<ItemResponse<TItem>>(async () =>
        {
            var response = await connector.GetAsync($"catalog-item/{id}");
            return await SingleItemFromResponse<TItem>(response);
        });
    }

    /// <summary>
    /// Creates a new Catalog-Item using the specified parameters.
    /// </summary>
    /// <param name="item">The item to create</param>
    /// <typeparam name="TItem">The Type of the response items, e.g. 'Container', 'Wastetype'</typeparam>
    /// <returns>An instance of the ItemResponse, containing an 'Item' (or derived 'Item' subclass).</returns>
    /// <exception cref="RecoverableEndpointException">If the Gartenia server was not reachable.</exception>
    /// <exception cref="InternalServerErrorException">If the Gartenia server returned an response with the 'InternalServerError' status code.</exception>
    /// <exception cref="ServiceUnavailableException">If the Gartenia server returned an response with the 'ServiceUnavailable' status code.</exception>
    /// <exception cref="CatalogException">If the response from the Gartenia server denied / indicates that the request (or the application) was not processed successfully. (HTTP-500)</exception>
    public async Task<ItemResponse<TItem>> CreateItem<TItem>(Item item) where TItem: Item
    {
        // Null properties are left out of the JSON body, so unset fields are not sent to the
        // server.
        var content = JsonConvert.SerializeObject(item, JsonSerializationBehavior.ExcludeAllNullValues);

        return await PerformExceptionHandledConnectorOperation(async () =>
        {
            var response = await connector.PostAsync("catalog-item", content);
            return await SingleItemFromResponse<TItem>(response);
        });
    }

    /// <summary>
    /// Updates the existing Catalog Item.
    /// </summary>
    /// <param name="item">The item to update. (Attention: Null values will be ignored in patch operations)</param>
    /// <typeparam name="TItem">The Type of the response items, e.g. 'Container', 'Wastetype'</typeparam>
    /// <returns>An instance of the ItemResponse, containing an 'Item' (or derived 'Item' subclass).</returns>
    /// <exception cref="RecoverableEndpointException">If the Gartenia server was not reachable.</exception>
    /// <exception cref="InternalServerErrorException">If the Gartenia server returned an response with the 'InternalServerError' status code.</exception>
    /// <exception cref="ServiceUnavailableException">If the Gartenia server returned an response with the 'ServiceUnavailable' status code.</exception>
    /// <exception cref="CatalogException">If the response from the Gartenia server denied / indicates that the request (or the application) was not processed successfully. (HTTP-500)</exception>
    public async Task<ItemResponse<TItem>> PatchItem<TItem>(Item item) where TItem: Item
    {
        // Because nulls are dropped, a property cannot be cleared to null through this call; it is
        // simply left unchanged on the server.
        var content = JsonConvert.SerializeObject(item, JsonSerializationBehavior.ExcludeAllNullValues);

        return await PerformExceptionHandledConnectorOperation(async () =>
        {
            // The item's Id selects the record to patch, so it must be set before calling.
            var response = await connector.PatchAsync($"catalog-item/{item.Id}", content);
            return await SingleItemFromResponse<TItem>(response);
        });
    }

    /// <summary>
    /// Deletes the Catalog-Item with the specified ID.
    /// </summary>
    /// <param name="id">The ID of the item to delete.</param>
    /// <typeparam name="TItem">The Type of the response items, e.g. 'Container', 'Wastetype'</typeparam>
    /// <returns>An instance of the ApiResponse, indicating the status of the delete operation.</returns>
    /// <exception cref="RecoverableEndpointException">If the Gartenia server was not reachable.</exception>
    /// <exception cref="InternalServerErrorException">If the Gartenia server returned an response with the 'InternalServerError' status code.</exception>
    /// <exception cref="ServiceUnavailableException">If the Gartenia server returned an response with the 'ServiceUnavailable' status code.</exception>
    /// <exception cref="CatalogException">If the response from the Gartenia server denied / indicates that the request (or the application) was not processed successfully. (HTTP-500)</exception>
    public async Task<ApiResponse> DeleteItemById<TItem>(int id) where TItem: Item
    {
        // TItem is not used in the request; the delete path is the same for every item type.
        return await PerformExceptionHandledConnectorOperation(async () =>
        {
            var response = await connector.DeleteAsync($"catalog-item/{id}");
            try
            {
                return await GenericApiResponseFromResponse(response);
            }
            catch (Exception ex) when (ex is InternalServerErrorException || ex is ServiceUnavailableException)
            {
                throw;
            }
            catch (EndpointException ex)
            {
                throw new CatalogException(ex.Message);
            }
        });
    }

    private static async Task<ItemResponse<TItem>> SingleItemFromResponse<TItem>(HttpResponseMessage response)
        where TItem: Item
    {
        // Status 500 and 503 are checked before the body is parsed, so an error page never reaches
        // the JSON deserializer.
        await ThrowExceptionOnServerError(response);

        // obtain result and deserialize it
        var responseContent = await GetResponseContent(response);
        try { 
            // A body that parses to nothing, such as an empty string, yields null rather than an
            // exception.
            return JsonConvert.DeserializeObject<ItemResponse<TItem>>(responseContent, JsonSerializationBehavior.ExcludeAllNullValues);
        }
        catch (JsonException ex)
        {
            // The raw body is appended to the message to show what the server actually returned.
            throw new CatalogException($"{ex.Message}{Environment.NewLine}Response body: {responseContent}");
        }
    }

    private static async Task<ItemCollectionResponse<TItem>> ItemCollectionFromResponse<TItem>(HttpResponseMessage response)
        where TItem: Item
    {
        await ThrowExceptionOnServerError(response);

        // obtain result and deserialize it
        var responseContent = await GetResponseContent(response);
        try { 
            return JsonConvert.DeserializeObject<ItemCollectionResponse<TItem>>(responseContent, JsonSerializationBehavior.ExcludeAllNullValues);
        }
        catch (JsonException ex)
        {
            throw new CatalogException($"{ex.Message}{Environment.NewLine}Response body: {responseContent}");
        }
    }

    private static async Task<UnitCollectionResponse> UnitCollectionFromResponse(HttpResponseMessage response)
    {
        await ThrowExceptionOnServerError(response);

        // obtain result and deserialize it
        var responseContent = await GetResponseContent(response);
        try { 
            return JsonConvert.DeserializeObject<UnitCollectionResponse>(responseContent, JsonSerializationBehavior.ExcludeAllNullValues);
        }
        catch (JsonException ex)
        {
            throw new CatalogException($"{ex.Message}{Environment.NewLine}Response body: {responseContent}");
        }
    }

    private static async Task<OrderTypeCollectionResponse> OrderTypeCollectionFromResponse(HttpResponseMessage response)
    {
        await ThrowExceptionOnServerError(response);

        // obtain result and deserialize it
        var responseContent = await GetResponseContent(response);
        try { 
            return JsonConvert.DeserializeObject<OrderTypeCollectionResponse>(responseContent, JsonSerializationBehavior.ExcludeAllNullValues);
        }
        catch (JsonException ex)
        {
            throw new CatalogException($"{ex.Message}{Environment.NewLine}Response body: {responseContent}");
        }
    }
}
