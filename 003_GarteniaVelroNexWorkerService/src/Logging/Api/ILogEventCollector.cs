using Gartenia.VelroNex.WorkerService.Reporting.Api;
using Gartenia.Util.Logging;

namespace Gartenia.VelroNex.WorkerService.Logging.Api;

/// <summary>
/// Beschreibt eine Datenstruktur, die <see cref="LogEvent"/>-Elemente sammelt, um die Liste dann zurückzugeben.<br/>
/// Besonders relevant ist dieser Collector bei der <see cref="IJobReportSender"/> als Log-Event-Speicher.
/// </summary>
public interface ILogEventCollector
{
    /// <summary>
    /// Fügt ein neues <see cref="LogEvent"/>-Element der eigenen Datenstruktur hinzu.
    /// </summary>
    /// <param name="evnt">Zu speicherndes Log-Event.</param>
    void OnLogEventOccured(LogEvent evnt);

    /// <summary>
    /// Gibt die Liste mit den gesammelten Log-Events zurück, gefiltert anhand des angegebenen <see cref="LogLevel"/>-Wertes.
    /// </summary>
    /// <param name="logLevelFilter">Filtert alle Log-Events heraus, deren <see cref="LogLevel"/> unter dem angegebenen Wert liegt.</param>
    /// <returns>Die gefilterte Liste mit den gesammelten Log-Events.</returns>
    List<LogEvent> GetLogEventCollection(LogLevel logLevelFilter);
}
