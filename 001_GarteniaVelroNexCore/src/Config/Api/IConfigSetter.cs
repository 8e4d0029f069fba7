/*
 * Writes one untyped configuration value under a string key.
 */
namespace Gartenia.VelroNex.Core.Config.Api;

public interface IConfigSetter
{
    void SetConfigValue(string configKey, object value);
}
