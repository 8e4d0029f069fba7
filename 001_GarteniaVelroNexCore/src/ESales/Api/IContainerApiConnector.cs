using Gartenia.ESales.ApiConnector.Models.Catalog;

namespace Gartenia.VelroNex.Core.ESales.Api;

/// <summary>
/// Portal connector for catalog containers; it adds nothing to IApiConnector.
/// </summary>
public interface IContainerApiConnector : IApiConnector<Container>
{
}
