/*
 * Describes a job's outcome as a type plus an optional message, and maps the worker-side result
 * type onto the protocol's result type. The mapping matches Interrupt and Failure by name and
 * turns every other value into Success.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.VelroNex.Protocol.Messages.Jobs;

namespace Gartenia.VelroNex.WorkerService.Jobs;

public static class JobResultTypeEnumExtension
{
    public static Protocol.Messages.Jobs.JobResultType ToProtocolJobResultType(this WorkerService.Jobs.JobResultType resultType)
    {
        return resultType switch
        {
            JobResultType.Interrupt => Protocol.Messages.Jobs.JobResultType.Interrupt,
            JobResultType.Failure => Protocol.Messages.Jobs.JobResultType.Failure,
            _ => Protocol.Messages.Jobs.JobResultType.Success
        };
    }
}

[ExcludeFromCodeCoverage]
public class JobResult
{
    public JobResultType Type { get; init; }
    public string Message { get; init; }
    
    public JobResult(JobResultType type, string message = "")
    {
        Type = type;
        Message = message;
    }
}
