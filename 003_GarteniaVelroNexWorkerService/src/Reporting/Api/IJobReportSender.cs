using Gartenia.Util.Logging;

namespace Gartenia.VelroNex.WorkerService.Reporting.Api;

/// <summary>
/// Abstraktion einer Klasse zum partiellen Sammeln und Senden eines Reports zu einem <see cref="IJob"/>-Lauf. Erst mit der Umsetzung der Methode <see cref="FinishReport"/> wird der gesammelte
/// Report entsprechend versendet.<br/>
/// Eine Besonderheit ist, dass die Implementierenden, wegen gleichbleibender Semantik, immer nur für den aktuell aktiven <see cref="IJob"/> zuständig sind.
/// </summary>
public interface IJobReportSender
{
    /// <summary>
    /// Nach einem Aufruf dieser Methode nimmt der Report keine weiteren auftretenden Log-Events mehr zur Kenntnis.
    /// </summary>
    void FinishReport();

    /// <summary>
    /// Platziert einen Datenblock für das übergebene <see cref="LogEvent"/>.<br/>
    /// Die Methode reagiert auf ein <see cref="JobReport"/> dementsprechend, ob es tatsächlich angebracht ist, ein <see cref="LogEvent"/> einzubinden.
    /// </summary>
    /// <param name="evnt">Log-Event, anhand dessen jede im Report-Prozess erstellte <see cref="JobReportLine"/> mit einem Datenblock versehen wird.</param>
    void AddReportLineFromEvent(LogEvent evnt);

    /// <summary>
    /// Führt die initiale Erstellung eines <see cref="JobReport"/> für den aktuell aktiven <see cref="IJob"/> aus. Diese Methode muss stets aufgerufen werden,
    /// bevor im Rahmen der Berichtserstellung Handlungen vollzogen werden.
    /// </summary>
    /// <param name="jobRunUuid">UUID des <see cref="IJob"/>-Laufes. Nach dessen Ende werden Log-Events gesammelt und verpackt, um an das Zielsystem transportiert zu werden.</param>
    void StartReportingForJobCycleWithId(string jobRunUuid);
}
