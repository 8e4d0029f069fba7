using Gartenia.Util.Logging;

namespace Gartenia.VelroNex.WorkerService.Logging.Api;

/// <summary>
/// Formatiert ein Log-Event in Bytes, um Log-Events in eine Datei zu speichern.
/// </summary>
public interface ILogEventFormatter
{
    /// <summary>
    /// Formatiert das Log-Event.
    /// </summary>
    /// <param name="logEvent">Log-Event, welches formatiert werden soll.</param>
    /// <returns>Die formatierten Bytes des Log-Events</returns>
    ReadOnlySpan<byte> Format(LogEvent logEvent);
}
