using Gartenia.VelroNex.Core.Config.Api;

namespace Gartenia.VelroNex.WorkerService.Config.Api;

/// <summary>
/// The service's execution switches, loaded from and saved to the portal.
/// </summary>
public interface IServiceConfig : IConfigLoader, IConfigSaver
{
}
