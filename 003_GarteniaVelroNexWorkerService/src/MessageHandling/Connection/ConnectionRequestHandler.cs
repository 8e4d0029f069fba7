/*
 * Answers a ConnectionRequest by comparing the client's version with the executing assembly's
 * version and replying with a success or failure ConnectionResponse. On a mismatch the result also
 * asks for the connection to be terminated.
 */
using System.Reflection;
using Gartenia.VelroNex.Protocol.Messages;
using Gartenia.VelroNex.Protocol.Messages.Connection;
using Gartenia.VelroNex.Protocol.Transport.Packing;
using Gartenia.VelroNex.WorkerService.MessageHandling.Api;

namespace Gartenia.VelroNex.WorkerService.MessageHandling.Connection;

public class ConnectionRequestHandler : IEnvelopeHandler
{
    private readonly JsonMessagePacker messagePacker = new();
    
    public bool CanHandleMessage(Envelope envelope) => 
        envelope.Contains<ConnectionRequest>();

    public EnvelopeHandlingResult Handle(Envelope envelope)
    {
        var connectionRequest = messagePacker.UnpackAs<ConnectionRequest>(envelope.Message);
        var result = new EnvelopeHandlingResult();

        var myAssemblyName = Assembly.GetExecutingAssembly().GetName();
        if (connectionRequest.ClientVersion.ToString(3) != (myAssemblyName.Version ?? new Version(0, 0, 0, 0)).ToString(3))
        {
            var errorPackedData = messagePacker.Pack(new ConnectionResponse().AsFailure()
                .WithMessage("Client und Service Version stimmen nicht überein"));
            var errorResponseEnvelope = Envelope.WithMessage<ConnectionResponse>(errorPackedData);
            // The failure response is still sent along with the termination request.
            return result.Containing(errorResponseEnvelope).IndicatingTermination();
        }

        var packedData = messagePacker.Pack(new ConnectionResponse().AsSuccess());
        var responseEnvelope = Envelope.WithMessage<ConnectionResponse>(packedData);
        return result.Containing(responseEnvelope);
    }
}
