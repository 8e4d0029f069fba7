namespace Gartenia.VelroNex.WorkerService.Config;

/// <summary>
/// Hält die Werte der Ausführungskonfiguration des WorkerService.
/// </summary>
public class ServiceExecutionConfig
{
    /// <summary>
    /// Maps to the remote key "transmitData" through the entry in ServiceConfig.
    /// </summary>
    public bool ExecuteJobs { get; set; }
    /// <summary>
    /// Maps to the remote key "transmitBaseData" through the entry in ServiceConfig.
    /// </summary>
    public bool ExecuteBaseDataJobWithNextCycle { get; set; }
}
