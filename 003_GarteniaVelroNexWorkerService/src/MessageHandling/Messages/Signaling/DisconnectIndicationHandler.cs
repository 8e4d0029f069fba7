/*
 * Answers a DisconnectIndication with a result that only asks for termination and carries no
 * response envelope.
 */
using Gartenia.VelroNex.Protocol.Messages;
using Gartenia.VelroNex.Protocol.Messages.Signaling;
using Gartenia.VelroNex.WorkerService.MessageHandling.Api;

namespace Gartenia.VelroNex.WorkerService.MessageHandling.Messages.Signaling;

public class DisconnectIndicationHandler : IEnvelopeHandler
{
    public bool CanHandleMessage(Envelope envelope) => 
        envelope.Contains<DisconnectIndication>();

    /// <summary>
    /// The envelope is not inspected beyond the check in CanHandleMessage.
    /// </summary>
    public EnvelopeHandlingResult Handle(Envelope e) => 
        new EnvelopeHandlingResult().IndicatingTermination();
}
