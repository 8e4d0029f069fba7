/*
 * Binds the JSON file config base to ApplicationConfig, exposed through IPendingConfig. IsComplete
 * likewise returns false while nothing has been loaded, since it does not trigger a lazy load.
 */
using Gartenia.VelroNex.Core.Config.Api;
using Gartenia.VelroNex.WorkerService.Config.Api;

namespace Gartenia.VelroNex.WorkerService.Config;

public class PendingAppConfig : JsonFileConfig<ApplicationConfig>, IPendingConfig
{
    public PendingAppConfig(string jsonFilePath, ConfigLoadingStrategy loadingStrategy = ConfigLoadingStrategy.Eager) : base(jsonFilePath, loadingStrategy)
    {
    }

    public bool IsComplete()
    {
        return config?.ConfigIsComplete() ?? false;
    }
}
