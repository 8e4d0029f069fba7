using System.Diagnostics.CodeAnalysis;
using Gartenia.VelroNex.Protocol.Messages.Api;

namespace Gartenia.VelroNex.Protocol.Messages.Signaling;

/// <summary>
/// Message which signals that a single Item shall be processed.
/// This message will be sent from Manager to Worker Application, 
/// because Manager Application requests a Worker Application to execute once like a single Processing Item only.
/// Sender of this message will expect a Response Message.
/// </summary>
[ExcludeFromCodeCoverage]
public class SingleBaseDataJobExecutionRequiredIndication : Message
{
    /// <summary>
    /// Default Constructor
    /// </summary>
    public SingleBaseDataJobExecutionRequiredIndication()
    {
    }
}
