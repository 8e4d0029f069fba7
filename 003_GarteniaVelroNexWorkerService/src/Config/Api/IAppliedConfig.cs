using Gartenia.VelroNex.Core.Config.Api;

namespace Gartenia.VelroNex.WorkerService.Config.Api;

/// <summary>
/// Liest aus einer bestehenden Konfiguration (aus dem TalvaLix-ESales-Bereich) und hält diese zum Abruf vor.
/// </summary>
public interface IAppliedConfig : IConfigLoader, IConfigGetter
{
    /// <summary>
    /// Prüft, ob alle Konfigurationswerte angegeben wurden.
    /// </summary>
    /// <returns> <see langword="true"/>, wenn alle Konfigurationswerte gesetzt wurden, andernfalls <see langword="false"/>.</returns>
    bool IsComplete();
}
