/*
 * Adds a Load step to the typed configuration reader.
 */
namespace Gartenia.VelroNex.Core.Config.Api;

public interface IConfigLoader : IConfigGetter
{
    public void Load();
}
