/*
 * Outcome of a job run: a result kind and a message, which defaults to an empty string when
 * omitted.
 */
using System.Diagnostics.CodeAnalysis;

namespace Gartenia.VelroNex.Protocol.Messages.Jobs;

[ExcludeFromCodeCoverage]
public class JobResult(JobResultType type, string message = "")
{
    public JobResultType Type { get; init; } = type;
    
    public string Message { get; init; } = message;
}

public enum JobResultType
{
    Success,
    Interrupt,
    Failure
}
