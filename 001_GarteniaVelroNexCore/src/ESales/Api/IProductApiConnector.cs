/*
 * Catalog connector with separate create, update, delete and list calls for bulk goods and waste
 * types; the overload is chosen by the argument's static type.
 */
using Gartenia.ESales.ApiConnector.Models.Catalog;

namespace Gartenia.VelroNex.Core.ESales.Api;

public interface IProductApiConnector
{
    Task<Bulkgood> Create(Bulkgood entity);
    Task<Wastetype> Create(Wastetype entity);
    Task<Bulkgood> Update(Bulkgood entity);
    Task<Wastetype> Update(Wastetype entity);
    Task<List<Bulkgood>> GetAllBulkgoods();
    Task<List<Wastetype>> GetAllWastetypes();
    Task Delete(Bulkgood entity);
    Task Delete(Wastetype entity);
}
