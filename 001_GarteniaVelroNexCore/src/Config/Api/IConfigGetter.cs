/*
 * Reads a typed configuration value for a string key.
 */
namespace Gartenia.VelroNex.Core.Config.Api;

public interface IConfigGetter
{
    T GetConfigValue<T>(string configKey);
}
