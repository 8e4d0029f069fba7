using Gartenia.VelroNex.WorkerService.Logging.Api;
using Gartenia.Util.Logging;

namespace Gartenia.VelroNex.WorkerService.Logging;

/// <summary>
/// Bestimmt die Regel, wie ein <see cref="ILogEventCollector"/> beim Aufräumen überschüssiger Einträge vorgehen soll.
/// </summary>
public enum LogEventCollectorHouseKeepingPolicy
{
    /// <summary>
    /// Neue Einträge werden hinzugefügt, bevor überschüssige <see cref="LogEvent"/>-Einträge entfernt werden.
    /// </summary>
    AddBeforeRemove,
    /// <summary>
    /// Überschüssige Einträge werden vor dem Hinzufügen neuer Einträge entfernt.
    /// </summary>
    RemoveBeforeAdd
}
