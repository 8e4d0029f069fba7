using Gartenia.ESales.ApiConnector.Models.Resource;

namespace Gartenia.VelroNex.Core.Talvalix.Api;

/// <summary>
/// Container here is the resource model, not the catalog Container that IContainerRepository uses.
/// </summary>
public interface IAddressContainerRepository : IRepository<Container>
{
}
