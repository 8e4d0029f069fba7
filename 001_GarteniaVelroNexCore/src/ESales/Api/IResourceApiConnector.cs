using Gartenia.ESales.ApiConnector.Models.Resource;

namespace Gartenia.VelroNex.Core.ESales.Api;

/// <summary>
/// Portal connector for any resource model; T is limited to Resource and its subtypes.
/// </summary>
public interface IResourceApiConnector<T> : IApiConnector<T> where T : Resource
{
}
