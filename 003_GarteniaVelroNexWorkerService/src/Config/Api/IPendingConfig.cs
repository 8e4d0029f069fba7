using Gartenia.VelroNex.Core.Config.Api;

namespace Gartenia.VelroNex.WorkerService.Config.Api;

/// <summary>
/// Umfasst eine Konfiguration, die angewendet werden soll (und somit noch als ausstehend gilt).
/// </summary>
public interface IPendingConfig : IConfigGetter, IConfigSaver, IConfigSetter
{
    /// <summary>
    /// Prüft, ob alle Pflichtwerte der Konfiguration gefüllt sind und somit alle Konditionen erfüllt sind, um verwendet zu werden.
    /// </summary>
    /// <returns><see langword="true"/>, wenn die Konfiguration vollständig ist, ansonsten <see langword="false"/>.</returns>
    bool IsComplete();
}
