/*
 * Handles a JobExecutionSuspensionRequiredIndication envelope. It stops job execution by setting
 * the service config flag ExecuteJobs to false and saving the config. It then returns both
 * execution flags, packed as JSON, in a CurrentServiceExecutionConfigResponse envelope so the
 * sender can see the resulting state.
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

    public class JobExecutionSuspensionRequiredIndicationHandler : IEnvelopeHandler
    {
        private readonly JsonMessagePacker messagePacker = new();

        public bool CanHandleMessage(Envelope envelope)
        {
            // Only the message type is checked. The envelope passed to Handle is never read.
            return envelope.Contains<JobExecutionSuspensionRequiredIndication>();
        }

        public EnvelopeHandlingResult Handle(Envelope envelope)
        {
            var serviceConfig = ServiceResolver.ResolveRequired<IServiceConfig>();

            // Only ExecuteJobs changes here. ExecuteBaseDataJobWithNextCycle keeps its earlier
            // value and is reported as it stands.
            serviceConfig.SetConfigValue("ExecuteJobs", false);

            serviceConfig.Save();

            // The flags are read back after the set and save rather than copied from constants, so
            // for example the reply shows ExecuteJobs false.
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
