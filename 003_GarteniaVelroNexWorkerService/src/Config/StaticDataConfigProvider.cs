using Gartenia.VelroNex.Core.Config.Api;

namespace Gartenia.VelroNex.WorkerService.Config;

/// <summary>
/// Greift auf ein statische Datenverzeichnis zu, um Konfigurationswerte herauszulesen.
/// </summary>
/// <param name="staticData">Die statischen Daten, aus denen gelesen werden soll.</param>
public class StaticDataConfigProvider(Dictionary<string, object> staticData) : IConfigGetter
{
    public T GetConfigValue<T>(string configKey)
    {
        if (staticData.TryGetValue(configKey, out object? value))
        {
            // Convert.ChangeType needs a convertible stored value; a null value for a value type
            // or an unconvertible string throws rather than returning a default.
            return (T)Convert.ChangeType(value, typeof(T))!;
        }

        // Unlike ServiceConfig, a missing key always throws here, because the data is fixed when
        // constructed.
        throw new KeyNotFoundException($"The given key '{configKey}' was not present in the config.");
    }
}
