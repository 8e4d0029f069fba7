/*
 * Creates, lists and deletes container resources in eSales through the resource part of the given
 * API client, and each response passes HandleReponseMessages before use. Update is not supported
 * and always throws NotSupportedException, so code reaching containers through
 * IResourceApiConnector must not call it.
 */
using Gartenia.VelroNex.Core.ESales.Api;
using Gartenia.ESales.ApiConnector;
using Gartenia.ESales.ApiConnector.Endpoints;
using Gartenia.ESales.ApiConnector.Models.Resource;
using System.Diagnostics.CodeAnalysis;

namespace Gartenia.VelroNex.Core.ESales;

public class ResourceContainerApiConnector(GarteniaESalesApiConnector eSalesApiConnector)
    : ApiConnector(eSalesApiConnector), IResourceApiConnector<Container>
{
    public async Task<Container> Create(Container resource)
    {
        var response = await this.eSalesApiConnector.Resource.CreateResource(resource);
        HandleReponseMessages(response);

        return response.Result.Resource;
    }

    public async Task<List<Container>> GetAll(string? filter = null)
    {
        // The filter is handed to GetAllResources unchanged, null included.
        var response = await this.eSalesApiConnector.Resource.GetAllResources<Container>(filter);
        HandleReponseMessages(response);

        return response.Result.Resources;
    }

    public async Task Delete(Container resource)
    {
        // Needs a resource with an id; Id!.Value throws InvalidOperationException otherwise.
        var response = await this.eSalesApiConnector.Resource.DeleteResourceById<Container>(resource.Id!.Value);
        HandleReponseMessages(response);
    }


    [ExcludeFromCodeCoverage]
    public Task<Container> Update(Container entity)
    {
        throw new NotSupportedException();
    }
}
