/*
 * Translates the worker's job state into the protocol message's job state. Running and Interrupted
 * map to their namesakes, and any other value, Idle included, maps to Idle.
 */
namespace Gartenia.VelroNex.WorkerService.Jobs;

public static class JobStateEnumExtension
{
    public static Protocol.Messages.Jobs.JobState ToProtocolJobState(this JobState jobState)
    {
        return jobState switch
        {
            JobState.Running => Protocol.Messages.Jobs.JobState.Running,
            JobState.Interrupted => Protocol.Messages.Jobs.JobState.Interrupted,
            _ => Protocol.Messages.Jobs.JobState.Idle
        };
    }
}
