/*
 * Handles a SingleBaseDataJobExecutionRequiredIndication envelope. It sets the service config flag
 * ExecuteBaseDataJobWithNextCycle to true and saves the config. It then returns both execution
 * flags, packed as JSON, in a CurrentServiceExecutionConfigResponse envelope. The result is the
 * same reply shape that the resumption and suspension handlers produce.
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

    public class SingleBaseDataJobExecutionRequiredIndicationHandler : IEnvelopeHandler
    {
        private readonly JsonMessagePacker messagePacker = new();

        public bool CanHandleMessage(Envelope envelope)
        {
            // The match depends on message type only. Handle does not inspect the envelope's
            // payload.
            return envelope.Contains<SingleBaseDataJobExecutionRequiredIndication>();
        }

        public EnvelopeHandlingResult Handle(Envelope envelope)
        {
            var serviceConfig = ServiceResolver.ResolveRequired<IServiceConfig>();

            // ExecuteJobs is left untouched. If jobs are suspended, the reply shows this flag true
            // next to ExecuteJobs false.
            serviceConfig.SetConfigValue("ExecuteBaseDataJobWithNextCycle", true);

            serviceConfig.Save();

            // Reading both flags back after the save makes the reply reflect the config as it now
            // stands.
            var response = new CurrentServiceExecutionConfigResponse
            {
                ExecuteBaseDataJobWithNextCycle = serviceConfig.GetConfigValue<bool>("ExecuteBaseDataJobWithNextCycle"),
                ExecuteJobs = serviceConfig.GetConfigValue<bool>("ExecuteJobs")
            };

            var packedData = messagePacker.Pack(response);

            var responseEnvelope = Envelope.WithMessage<CurrentServiceExecutionConfigResponse>(packedData);

            return new EnvelopeHandlingResult().Containing(responseEnvelope);
        }
    }
}
