using System.Diagnostics.CodeAnalysis;
using Gartenia.VelroNex.Protocol.Messages.Api;

namespace Gartenia.VelroNex.Protocol.Messages.Signaling;

/// <summary>
/// Message which signals that a running Job shall be stopped 
/// and all its spawned Actions shall have been stopped before.
/// This message will be sent from Manager to Worker Application, 
/// because Manager Application requests a Worker Application to suspend the Job.
/// Sender of this message will expect a Response Message.
/// </summary>
[ExcludeFromCodeCoverage]
public class JobExecutionSuspensionRequiredIndication : Message
{
    /// <summary>
    /// Default Constructor
    /// </summary>
    public JobExecutionSuspensionRequiredIndication()
    {
    }
}
