/*
 * Binds the JSON file config base to ApplicationConfig. IsComplete returns false while no config
 * object is held, for example under lazy loading before the first get, set or save, because it
 * does not trigger a load itself.
 */
using Gartenia.VelroNex.WorkerService.Config.Api;

namespace Gartenia.VelroNex.WorkerService.Config;

public class AppliedAppConfig : JsonFileConfig<ApplicationConfig>, IAppliedConfig
{
    public AppliedAppConfig(string jsonFilePath, ConfigLoadingStrategy loadingStrategy = ConfigLoadingStrategy.Eager) : base(jsonFilePath, loadingStrategy)
    {
    }
    
    public bool IsComplete()
    {
        return config?.ConfigIsComplete() ?? false;
    }
}
