/*
 * Adds a pending-changes check and a Save step to configuration writing.
 */
namespace Gartenia.VelroNex.Core.Config.Api;

public interface IConfigSaver : IConfigSetter
{
    bool HasUnsavedChanges();
    public void Save();
}
