using Gartenia.ESales.ApiConnector.Models.Catalog;

namespace Gartenia.VelroNex.Core.Talvalix.Api;

/// <summary>
/// The ERP repository for materials, typed on the portal's Product model.
/// </summary>
public interface IMaterialRepository : IRepository<Product>
{
}
