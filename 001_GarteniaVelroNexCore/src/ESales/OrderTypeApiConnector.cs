/*
 * Reads the full list of order types from the eSales catalog through the given API client. The
 * response goes to the inherited HandleReponseMessages before its OrderTypes list is returned
 * unchanged to the caller.
 */
using Gartenia.VelroNex.Core.ESales.Api;
using Gartenia.ESales.ApiConnector;
using Gartenia.ESales.ApiConnector.Endpoints;
using Gartenia.ESales.ApiConnector.Models.Catalog;
using Gartenia.ESales.ApiConnector.Protocols.CatalogApi;

namespace Gartenia.VelroNex.Core.ESales;

public class OrderTypeApiConnector(GarteniaESalesApiConnector eSalesApiConnector) : ApiConnector(eSalesApiConnector), IOrderTypeApiConnector
{
    /// <summary>
    /// Gets all available order types in eSales
    /// </summary>
    /// <returns></returns>
    public async Task<List<OrderType>> GetAll()
    {
        var response = await this.eSalesApiConnector.Catalog.GetAllOrderTypes();
        HandleReponseMessages(response);

        return response.Result.OrderTypes;
    }
}
