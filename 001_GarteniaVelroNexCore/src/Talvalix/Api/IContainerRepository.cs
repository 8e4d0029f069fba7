using Gartenia.ESales.ApiConnector.Models.Catalog;

namespace Gartenia.VelroNex.Core.Talvalix.Api;

/// <summary>
/// ERP repository for catalog containers, as opposed to the resource containers of
/// IAddressContainerRepository.
/// </summary>
public interface IContainerRepository : IRepository<Container>
{
}
