namespace Gartenia.VelroNex.WorkerService.Jobs;

/// <summary>
/// Enthält die Information, welchen finalen Zustand ein Job nach seiner Ausführung hat.
/// </summary>
public enum JobResultType
{
    /// <summary>
    /// Der Job wurde ohne Unterbrechung oder Fehlerfälle abgeschlossen, das Ergebnis ist dementsprechend ein Erfolg.
    /// </summary>
    Success,
    /// <summary>
    /// Der Jobs wurde freiwillig beendet, es liegt somit eine Unterbrechung vor.
    /// </summary>
    Interrupt,
    /// <summary>
    /// Der Job konnte nicht beendet werden, ohne dass es zu einem Fehler kam, der den weiteren Verlauf wegen des Abbruchs verhindert.
    /// </summary>
    Failure
}
