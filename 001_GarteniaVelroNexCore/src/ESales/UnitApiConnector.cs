/*
 * Reads all units from the eSales catalog through the given API client and returns the response's
 * Units list after the inherited HandleReponseMessages has been applied to the response.
 */
using Gartenia.VelroNex.Core.ESales.Api;
using Gartenia.ESales.ApiConnector;
using Gartenia.ESales.ApiConnector.Endpoints;
using Gartenia.ESales.ApiConnector.Models.Catalog;
using Gartenia.ESales.ApiConnector.Protocols.CatalogApi;

namespace Gartenia.VelroNex.Core.ESales;

public class UnitApiConnector(GarteniaESalesApiConnector eSalesApiConnector) : ApiConnector(eSalesApiConnector), IUnitApiConnector
{
    /// <summary>
    /// Gets all available units in eSales
    /// </summary>
    /// <returns></returns>
    public async Task<List<Unit>> GetAll()
    {
        var response = await this.eSalesApiConnector.Catalog.GetAllUnits();
        HandleReponseMessages(response);

        return response.Result.Units;
    }
}
