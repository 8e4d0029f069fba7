/*
 * Saves the database connection values sent in a request. It unpacks them and writes the five Db
 * keys through IConfigSaver, then persists them, all while the job executer's idle lock is
 * engaged. It reports success along with whether the executer was idle. An exception during
 * unpacking, resolving or saving becomes a failure response carrying the exception message.
 */
using Gartenia.VelroNex.Core.Config.Api;
using Gartenia.VelroNex.Protocol.Messages;
using Gartenia.VelroNex.Protocol.Messages.Api;
using Gartenia.VelroNex.Protocol.Messages.Config;
using Gartenia.VelroNex.Protocol.Transport.Packing;
using Gartenia.VelroNex.WorkerService.MessageHandling.Api;
using Gartenia.VelroNex.WorkerService.Jobs;
using Gartenia.Util.Servicing;

namespace Gartenia.VelroNex.WorkerService.MessageHandling.Config;

public class DatabaseConfigSaveRequestHandler: IEnvelopeHandler
{
    private readonly JsonMessagePacker messagePacker = new JsonMessagePacker();
    private readonly IConfigSaver configWriter = ServiceResolver.ResolveRequired<IConfigSaver>();

    public bool CanHandleMessage(Envelope envelope)
    {
        return envelope.Contains<DatabaseConfigSaveRequest>();
    }

    /// <summary>
    /// Updates the config file with the given config values
    /// </summary>
    public EnvelopeHandlingResult Handle(Envelope envelope)
    {
        // Created up front so the catch has an object to mark as failed; on success it is replaced
        // by the response that UpdateConfigFromRequest returns.
        var configResponse = new ConfigSaveResponse();
        
        try
        {
            configResponse = UpdateConfigFromRequest(envelope);
        }
        catch (Exception ex)
        {
            // The message is the raw exception text, for example from a failed Save.
            configResponse.AsFailure().WithMessage(ex.Message);
        }

        var responseMessage = messagePacker.Pack(configResponse);
        var responseEnvelope = Envelope.WithMessage<ConfigSaveResponse>(responseMessage);
        return new EnvelopeHandlingResult().Containing(responseEnvelope);
    }

    private ConfigSaveResponse UpdateConfigFromRequest(Envelope envelope)
    {
        var configSaveRequest = messagePacker.UnpackAs<DatabaseConfigSaveRequest>(envelope.Message);
        // Resolved on each call, unlike configWriter, which is resolved once when the handler is
        // constructed.
        var jobExecuter = ServiceResolver.ResolveRequired<JobExecuter>();
        
        // The idle lock is held while the values are written and the state is read, so
        // AlreadyApplied reflects the state during the save. It is released in the finally, also
        // when SetConfigValues throws.
        jobExecuter.EngageIdleLock();
        try
        {
            SetConfigValues(configSaveRequest);

            var configResponse = new ConfigSaveResponse
            {
                ResultType = RequestResultType.Success,
                Messages = ["Datenbank-Verbindungsdaten erfolgreich gespeichert"],
                AlreadyApplied = jobExecuter.CurrentState == JobExecutionState.Idle
            };

            return configResponse;
        }
        finally
        {
            jobExecuter.DisengageIdleLock();
        }
    }

    /// <summary>
    /// All five values are set before Save is called once. If a SetConfigValue call throws, Save is
    /// not reached and the exception reaches the catch in Handle.
    /// </summary>
    private void SetConfigValues(DatabaseConfigSaveRequest configSaveRequest)
    {
        configWriter.SetConfigValue("DbDataSourceName", configSaveRequest.DbDataSourceName);
        configWriter.SetConfigValue("DbUsername", configSaveRequest.DbUsername);
        configWriter.SetConfigValue("DbPassword", configSaveRequest.DbPassword);

        configWriter.SetConfigValue("DbDatabaseName", configSaveRequest.DbDatabaseName);
        configWriter.SetConfigValue("DbPrincipalName", configSaveRequest.DbPrincipalName);
        
        configWriter.Save();
    }
}
