/*
 * Answers a request for the service's execution switches. It reads the ExecuteJobs and
 * ExecuteBaseDataJobWithNextCycle booleans from the service config and packs them into a response
 * envelope; the request content is not read. The service config is resolved once, when the handler
 * is constructed.
 */
using Gartenia.VelroNex.Core.Config.Api;
using Gartenia.VelroNex.Protocol.Messages;
using Gartenia.VelroNex.Protocol.Messages.Config;
using Gartenia.VelroNex.Protocol.Transport.Packing;
using Gartenia.VelroNex.WorkerService.Config.Api;
using Gartenia.VelroNex.WorkerService.MessageHandling.Api;
using Gartenia.Util;
using Gartenia.Util.Servicing;

namespace Gartenia.VelroNex.WorkerService.MessageHandling.Config;

public class CurrentServiceExecutionConfigRequestHandler : IEnvelopeHandler
{
    private readonly JsonMessagePacker messagePacker = new JsonMessagePacker();
    private readonly IServiceConfig serviceConfig = ServiceResolver.ResolveRequired<IServiceConfig>();

    public bool CanHandleMessage(Envelope envelope)
    {
        return envelope.Contains<CurrentServiceExecutionConfigRequest>();
    }

    // Handle thu given message envelope, returns a response envelope (or null) and an iindication if the communication should be terminated afterwards.
    public EnvelopeHandlingResult Handle(Envelope envelope)
    {
        // Both values are read on each request, so the response reflects whatever serviceConfig
        // returns at that moment.
        var responseMessage = new CurrentServiceExecutionConfigResponse
        {
            ExecuteJobs = serviceConfig.GetConfigValue<bool>("ExecuteJobs"),
            ExecuteBaseDataJobWithNextCycle = serviceConfig.GetConfigValue<bool>("ExecuteBaseDataJobWithNextCycle")
        };

        var packedData = messagePacker.Pack(responseMessage);
        var responseEnvelope = Envelope.WithMessage<CurrentServiceExecutionConfigResponse>(packedData);
        return new EnvelopeHandlingResult().Containing(responseEnvelope);
    }
}
