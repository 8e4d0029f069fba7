namespace Gartenia.VelroNex.WorkerService.MessageHandling.Config;

/// <summary>
/// Liefert die Information, wie die Prüfung einer zu setzenden Konfiguration ausgegangen ist.
/// </summary>
public enum ConfigCheckResultType
{
    /// <summary>
    /// Die geprüfte Konfiguration gilt als dienlich.
    /// </summary>
    Success,
    /// <summary>
    /// Die geprüfte Config ist nicht zweckdienlich, z.B. fehlt eine Pflichteinstellung.
    /// </summary>
    Failure
}
