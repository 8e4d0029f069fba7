namespace Gartenia.VelroNex.WorkerService.Jobs;

/// <summary>
/// Enthält die Information, welchen Ausführungsstatus ein Jobs hat.
/// </summary>
public enum JobExecutionState
{
    /// <summary>
    /// Der Job befindet sich in einem leerlaufenden Status und wartet auf Anweisungen.
    /// </summary>
    Idle,
    /// <summary>
    /// Der Job wird gerade ausgeführt.
    /// </summary>
    Running
}
