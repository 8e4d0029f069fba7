namespace Gartenia.VelroNex.WorkerService.Jobs;

/// <summary>
/// Enthält die Information, welchen Status ein Job hat.
/// </summary>
public enum JobState
{
    /// <summary>
    /// Der Job ist noch nicht ausgeführt worden.
    /// </summary>
    Idle,
    /// <summary>
    /// Der Job wird gerade ausgeführt.
    /// </summary>
    Running,
    /// <summary>
    /// Der Job wurde unterbrochen.
    /// </summary>
    Interrupted
}
