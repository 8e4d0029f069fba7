/*
 * Answers a request asking whether the pending configuration is complete. It replies Success when
 * IPendingConfig reports completeness and NotReady otherwise; the request body is not read. The
 * pending config is resolved in a field initializer, so ServiceResolver must have it registered
 * before this handler is constructed.
 */
using Gartenia.VelroNex.Protocol.Messages;
using Gartenia.VelroNex.Protocol.Messages.Api;
using Gartenia.VelroNex.Protocol.Messages.Config;
using Gartenia.VelroNex.Protocol.Transport.Packing;
using Gartenia.VelroNex.WorkerService.Config.Api;
using Gartenia.VelroNex.WorkerService.MessageHandling.Api;
using Gartenia.Util;
using Gartenia.Util.Servicing;

namespace Gartenia.VelroNex.WorkerService.MessageHandling.Config;

public class CheckConfigCompleteRequestHandler: IEnvelopeHandler
{
    private readonly JsonMessagePacker messagePacker = new JsonMessagePacker();
    private readonly IPendingConfig pendingConfig = ServiceResolver.ResolveRequired<IPendingConfig>();
    
    public bool CanHandleMessage(Envelope envelope)
    {
        return envelope.Contains<CheckConfigCompleteRequest>();
    }

    public EnvelopeHandlingResult Handle(Envelope envelope)
    {
        var response = new CheckConfigCompleteResponse
        {
            ResultType = pendingConfig.IsComplete() 
                        ? RequestResultType.Success 
                        : RequestResultType.NotReady
        };

        var responseMessage = messagePacker.Pack(response);
        var responseEnvelope = Envelope.WithMessage<CheckConfigCompleteResponse>(responseMessage);

        return new EnvelopeHandlingResult().Containing(responseEnvelope);
    }
}
