using Gartenia.VelroNex.Core.Config.Api;

namespace Gartenia.VelroNex.WorkerService.Config.Api;

/// <summary>
/// Lädt die Ausführungsschalter des Dienstes aus dem Portal und speichert sie dorthin.
/// </summary>
public interface IServiceConfig : IConfigLoader, IConfigSaver
{
}
