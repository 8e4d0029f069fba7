/*
 * Status of one job, sent as one part of a sequence. The identifier, state and EndOfTransmission
 * are required; the last execution time and result are optional and may be null.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.VelroNex.Protocol.Messages.Api;

namespace Gartenia.VelroNex.Protocol.Messages.Jobs;

[ExcludeFromCodeCoverage]
public class JobStatusResponse : Message, IDivisible
{
    public required string JobIdentifier { get; set; }
    
    public required JobState State { get; set; }

    public DateTime? LastExecutionDateTime { get; set; }

    public JobResult? LastExecutionResult { get; set; }
    
    public required bool EndOfTransmission { get; set; }
}

public enum JobState
{
    Idle,
    Running,
    Interrupted
}
