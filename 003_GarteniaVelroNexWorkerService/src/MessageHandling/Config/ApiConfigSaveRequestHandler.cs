/*
 * Saves the API base URL and token from an ApiConfigSaveRequest into the pending configuration and
 * answers with a ConfigSaveResponse. While the values are written, the JobExecuter's idle lock is
 * engaged so jobs are held back, and a finally block releases it. Once the pending configuration
 * reports itself complete, a health and version ping is sent. Any exception from unpacking, saving
 * or pinging becomes a failure response carrying the exception message, so Handle returns a
 * response envelope in every case.
 */
using Gartenia.VelroNex.Core.Config.Api;
using Gartenia.VelroNex.Protocol.Messages;
using Gartenia.VelroNex.Protocol.Messages.Api;
using Gartenia.VelroNex.Protocol.Messages.Config;
using Gartenia.VelroNex.Protocol.Transport.Packing;
using Gartenia.VelroNex.WorkerService.Config.Api;
using Gartenia.VelroNex.WorkerService.Jobs;
using Gartenia.VelroNex.WorkerService.MessageHandling.Api;
using Gartenia.VelroNex.WorkerService.Reporting;
using Gartenia.Util.Servicing;

namespace Gartenia.VelroNex.WorkerService.MessageHandling.Config;

public class ApiConfigSaveRequestHandler : IEnvelopeHandler
{
    private readonly JsonMessagePacker messagePacker = new();
    private readonly IPendingConfig pendingConfig = ServiceResolver.ResolveRequired<IPendingConfig>();
    
    public bool CanHandleMessage(Envelope envelope) => 
        envelope.Contains<ApiConfigSaveRequest>();

    public EnvelopeHandlingResult Handle(Envelope envelope)
    {
        // Created up front so the catch block has a response to mark as failed when
        // UpdateConfigFromRequest throws before returning one.
        ConfigSaveResponse response = new();

        try
        {
            response = UpdateConfigFromRequest(envelope);
        }
        catch (Exception e)
        {
            response.AsFailure().WithMessage(e.Message);
        }
        
        var packedData = messagePacker.Pack(response);
        var responseEnvelope = Envelope.WithMessage<ConfigSaveResponse>(packedData);
        
        return new EnvelopeHandlingResult().Containing(responseEnvelope);
    }

    private ConfigSaveResponse UpdateConfigFromRequest(Envelope envelope)
    {
        var configSaveRequest = messagePacker.UnpackAs<ApiConfigSaveRequest>(envelope.Message);

        var executer = ServiceResolver.ResolveRequired<JobExecuter>();
        // Released in the finally, so a failed save or ping does not keep jobs blocked.
        executer.EngageIdleLock(); // block jobs from executing
        try
        {
            SetConfigValues(configSaveRequest);

            // The ping reads the base URL from the pending configuration, so it must come after
            // the values are set.
            if (pendingConfig.IsComplete())
            {
                HealthPingSender.SendHealthAndVersionPing(pendingConfig);
            }

            var response = new ConfigSaveResponse
            {
                ResultType = RequestResultType.Success,
                Messages = ["API-Verbindungsdaten erfolgreich gespeichert"],
                AlreadyApplied = executer.CurrentState == JobExecutionState.Idle
            };
            return response;
        }
        finally
        {
            executer.DisengageIdleLock(); // release jobs execution
        }
    }

    private void SetConfigValues(ApiConfigSaveRequest configSaveRequest)
    {
        pendingConfig.SetConfigValue("ApiBaseUrl", configSaveRequest.ApiBaseUrl);
        pendingConfig.SetConfigValue("ApiToken", configSaveRequest.ApiToken);
        pendingConfig.Save();
    }
}
