/*
 * Wraps the resource endpoints of the remote API for a Resource subtype TResource: create, list
 * with optional filter, limit and offset, and delete by ID. Each method builds a path, sends the
 * request through the shared connector inside the inherited
 * PerformExceptionHandledConnectorOperation, and parses the reply into a generic response type.
 * Replies go through this class's ParseResponse, which checks for server errors first and rewraps
 * other EndpointExceptions as ResourceException. The delete method applies the same rewrapping
 * around GenericApiResponseFromResponse.
 */
using Gartenia.ESales.ApiConnector.Models.Resource;
using Gartenia.ESales.ApiConnector.Protocols;
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Gartenia.ESales.ApiConnector.Protocols.ResourceApi;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;

namespace Gartenia.ESales.ApiConnector.Endpoints;

/// <summary>
///     Provides method to transmit with the resource API
/// </summary>
public class ResourceApi : Endpoint
{
    private readonly ESalesApiConnector connector;

    /// <summary>
    ///     Constructor for resource API
    /// </summary>
    /// <param name="connector">ESalesApiConnector instance</param>
    public ResourceApi(ESalesApiConnector connector)
    {
        this.connector = connector;
    }

    /// <summary>
    ///     Create a resource
    /// </summary>
    /// <param name="resource">Resource to create</param>
    /// <returns></returns>
    public async Task<ResourceResponse<TResource>> CreateResource<TResource>(TResource resource) where TResource: Resource 
    {
        // Serialization runs before the guarded operation, so its errors are not handled by the
        // wrapper. The POST path is "resource/container" for every TResource.
        string content = JsonConvert.SerializeObject(resource, JsonSerializationBehavior.ExcludeAllNullValues);

        return await PerformExceptionHandledConnectorOperation(async () =>
        {
            return await SingleResourceFromResponse<TResource>(await connector.PostAsync("resource/container", content));
        });
    }

    /// <summary>
    ///     Get all resources by filter, limit and offset
    /// </summary>
    /// <param name="filter">Filter condition to be applied</param>
    /// <param name="limit">Maximum amount of records to be returned</param>
    /// <param name="offset">Offest to apply to returned records</param>
    /// <returns></returns>
    public async Task<ResourceCollectionResponse<TResource>> GetAllResources<TResource>(string? filter = null, int? limit = null, int? offset = null) where TResource : Resource
    {
        // The inherited helper builds the optional query from the filter, limit and offset.
        string filterLimitOffsetString = BuildFilterLimitOffsetString(filter, limit, offset);

        ResourceType type = typeof(TResource) == typeof(Container) ? ResourceType.Container : ResourceType.Container;

        // The path is "resources/" followed by the string value of the resource type; when the
        // helper returned a string s, "?" + s is appended to it.
        string requestString = "resources/" + type.GetStringValue();
        if (filterLimitOffsetString != null)
        {
            requestString += "?" + filterLimitOffsetString;
        }

        return await PerformExceptionHandledConnectorOperation(async () =>
        {
            return await ResourceCollectionFromResponse<TResource>(await connector.GetAsync(requestString));
        });
    }

    /// <summary>
    ///     Delete a resource by id
    /// </summary>
    /// <param name="id">ID of resource to be deleted</param>
    /// <returns></returns>
    public async Task<ApiResponse> DeleteResourceById<TResource>(int id) where TResource : Resource
    {
        return await PerformExceptionHandledConnectorOperation(async () =>
        {
            // The delete path is "resource/container/{id}", so id 9 gives "resource/container/9";
            // TResource does not change it.
            HttpResponseMessage response = await connector.DeleteAsync("resource/container/" + id.ToString());
            // The two server-error types are rethrown unchanged and must come before the
            // EndpointException clause, which turns every other EndpointException into a
            // ResourceException.
            try
            {
                return await GenericApiResponseFromResponse(response);
            }
            catch (InternalServerErrorException) { throw; }
            catch (ServiceUnavailableException) { throw; }
            catch (EndpointException e)
            {
                // Only the message is carried over into the new exception.
                throw new ResourceException(e.Message);
            }
        });
    }
    private static async Task<ResourceResponse<TResource>> SingleResourceFromResponse<TResource>(HttpResponseMessage response) where TResource : Resource
    {
        return await ParseResponse<ResourceResponse<TResource>>(response);
    }

    private static async Task<ResourceCollectionResponse<TResource>> ResourceCollectionFromResponse<TResource>(HttpResponseMessage response) where TResource : Resource 
    {
        return await ParseResponse<ResourceCollectionResponse<TResource>>(response);
    }
    /// <summary>
    /// Hides the inherited parser; the unqualified calls in the helpers above resolve to this
    /// version.
    /// </summary>
    protected static async Task<TResponse> ParseResponse<TResponse>(HttpResponseMessage response)
    {
        // This check sits outside the try, so its exceptions are not rewrapped as
        // ResourceException.
        await ThrowExceptionOnServerError(response);
        try
        {
            // Naming Endpoint explicitly avoids calling this method again.
            return await Endpoint.ParseResponse<TResponse>(response);
        }
        catch (EndpointException e)
        {
            // Parsing failures reach callers as ResourceException with the original message.
            throw new ResourceException(e.Message);
        }
    }
}
