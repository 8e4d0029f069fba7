using System.Diagnostics.CodeAnalysis;
using Gartenia.VelroNex.Protocol.Messages.Api;

namespace Gartenia.VelroNex.Protocol.Messages.Signaling;

/// <summary>
/// Message which signals that a suspended Job shall be resumed.
/// Manager Application requests a Worker Application to resume the Job.
/// Sender of this message will expect a Response Message.
/// </summary>
[ExcludeFromCodeCoverage]
public class JobExecutionResumptionRequiredIndication : Message
{
    /// <summary>
    /// Default Constructor
    /// </summary>
    public JobExecutionResumptionRequiredIndication()
    {
    }
}
