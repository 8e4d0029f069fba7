/*
 * Reply with two required job-execution flags; both must be set in the object initializer.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.VelroNex.Protocol.Messages.Api;

namespace Gartenia.VelroNex.Protocol.Messages.Config;
[ExcludeFromCodeCoverage]
public class CurrentServiceExecutionConfigResponse : Message
{
    public required bool ExecuteJobs { get; set; }
    
    public required bool ExecuteBaseDataJobWithNextCycle { get; set; }
}
