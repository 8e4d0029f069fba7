/*
 * Handles a JobExecutionResumptionRequiredIndication envelope. It turns job execution back on by
 * setting the service config flag ExecuteJobs to true and saving the config. It then reads both
 * execution flags back and returns them, JSON-packed, in a CurrentServiceExecutionConfigResponse
 * envelope.
 */
namespace Gartenia.VelroNex.WorkerService.MessageHandling.Messages.Signaling
{
    using Gartenia.VelroNex.Protocol.Messages;
    using Gartenia.VelroNex.Protocol.Messages.Config;
    using Gartenia.VelroNex.Protocol.Messages.Signaling;
    using Gartenia.VelroNex.Protocol.Transport.Packing;
    using Gartenia.VelroNex.WorkerService.Config.Api;
    using Gartenia.VelroNex.WorkerService.MessageHandling.Api;
    using Gartenia.Util.Servicing;

    using System;

    public class JobExecutionResumptionRequiredIndicationHandler : IEnvelopeHandler
    {
        private readonly JsonMessagePacker messagePacker = new();

        /// <summary>
        /// Envelopes are matched by message type alone. Handle never reads the envelope, so the
        /// indication's payload plays no part here.
        /// </summary>
        public bool CanHandleMessage(Envelope envelope)
        {
            return envelope.Contains<JobExecutionResumptionRequiredIndication>();
        }

        public EnvelopeHandlingResult Handle(Envelope envelope)
        {
            var serviceConfig = ServiceResolver.ResolveRequired<IServiceConfig>();

            // The value is written without checking it first, so a repeated resumption just writes
            // true again.
            serviceConfig.SetConfigValue("ExecuteJobs", true);

            serviceConfig.Save();

            // Both flags are read back after the write, so the reply reports the config's current
            // values: ExecuteJobs is true, and ExecuteBaseDataJobWithNextCycle is whatever it
            // already held.
            var response = new CurrentServiceExecutionConfigResponse
            {
                ExecuteBaseDataJobWithNextCycle = serviceConfig.GetConfigValue<bool>("ExecuteBaseDataJobWithNextCycle"),
                ExecuteJobs = serviceConfig.GetConfigValue<bool>("ExecuteJobs")
            };

            var packedData = messagePacker.Pack(response);

            // The type argument labels the envelope with the same response type that was packed.
            var responseEnvelope = Envelope.WithMessage<CurrentServiceExecutionConfigResponse>(packedData);

            return new EnvelopeHandlingResult().Containing(responseEnvelope);
        }
    }
}
