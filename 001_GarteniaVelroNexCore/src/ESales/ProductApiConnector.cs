/*
 * Creates, patches, lists and deletes the two catalog item kinds, Bulkgood and Wastetype, in
 * eSales. Each operation has one overload per kind, and each overload calls the same generic
 * catalog method with that kind as the type argument. Each response goes through
 * HandleReponseMessages before its item or items are returned.
 */
using Gartenia.VelroNex.Core.ESales.Api;
using Gartenia.ESales.ApiConnector;
using Gartenia.ESales.ApiConnector.Endpoints;
using Gartenia.ESales.ApiConnector.Models.Catalog;
using Gartenia.ESales.ApiConnector.Protocols.CatalogApi;

namespace Gartenia.VelroNex.Core.ESales;

public class ProductApiConnector(GarteniaESalesApiConnector eSalesApiConnector) 
    : ApiConnector(eSalesApiConnector), IProductApiConnector
{
    public async Task<Bulkgood> Create(Bulkgood entity)
    {
        var response = await this.eSalesApiConnector.Catalog.CreateItem<Bulkgood>(entity);
        HandleReponseMessages(response);

        return response.Result.Item;
    }

    public async Task<Wastetype> Create(Wastetype entity)
    {
        var response = await this.eSalesApiConnector.Catalog.CreateItem<Wastetype>(entity);
        HandleReponseMessages(response);

        return response.Result.Item;
    }

    public async Task<Wastetype> Update(Wastetype entity)
    {
        var response = await this.eSalesApiConnector.Catalog.PatchItem<Wastetype>(entity);
        HandleReponseMessages(response);

        return response.Result.Item;
    }

    public async Task<Bulkgood> Update(Bulkgood entity)
    {
        var response = await this.eSalesApiConnector.Catalog.PatchItem<Bulkgood>(entity);
        HandleReponseMessages(response);

        return response.Result.Item;
    }

    public async Task<List<Bulkgood>> GetAllBulkgoods()
    {
        // filter for erp_id!=null is because only wastetypes and bulkgoods that were imported from erp
        // have erp_id set in eSales
        string filter = "erp_id!=null";
        var response = await this.eSalesApiConnector.Catalog.GetAllItems<Bulkgood>(filter);
        HandleReponseMessages(response);

        return response.Result.Items;
    }

    public async Task<List<Wastetype>> GetAllWastetypes()
    {
        // filter for erp_id!=null is because only wastetypes and bulkgoods that were imported from erp
        // have erp_id set in eSales
        string filter = "erp_id!=null";
        var response = await this.eSalesApiConnector.Catalog.GetAllItems<Wastetype>(filter);
        HandleReponseMessages(response);

        return response.Result.Items;
    }

    public async Task Delete(Wastetype entity)
    {
        // entity.Id!.Value throws InvalidOperationException for an item without an id, so only
        // items carrying an eSales id can be deleted.
        var response = await this.eSalesApiConnector.Catalog.DeleteItemById<Wastetype>(entity.Id!.Value);
        HandleReponseMessages(response);
    }

    public async Task Delete(Bulkgood entity)
    {
        // Same as the Wastetype overload, with Bulkgood as the type argument.
        var response = await this.eSalesApiConnector.Catalog.DeleteItemById<Bulkgood>(entity.Id!.Value);
        HandleReponseMessages(response);
    }
}
