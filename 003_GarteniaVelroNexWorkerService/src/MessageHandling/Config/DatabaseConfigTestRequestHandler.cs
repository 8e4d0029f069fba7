/*
 * Answers a database connection test request. It builds a config from the five Db values in the
 * request, opens an ODBC connection with it and replies with a success or failure message. The
 * values go only into a StaticDataConfigProvider created for this test. CheckDatabaseConfig turns
 * any exception from opening the connection into a failure carrying the exception message.
 * TryOpenConnection is virtual, so a subclass can replace the real connection attempt.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.VelroNex.Core.Config.Api;
using Gartenia.VelroNex.Core.Talvalix.Database.Odbc;
using Gartenia.VelroNex.Protocol.Messages;
using Gartenia.VelroNex.Protocol.Messages.Api;
using Gartenia.VelroNex.Protocol.Messages.Config;
using Gartenia.VelroNex.Protocol.Transport.Packing;
using Gartenia.VelroNex.WorkerService.Config;
using Gartenia.VelroNex.WorkerService.MessageHandling.Api;

namespace Gartenia.VelroNex.WorkerService.MessageHandling.Config;

public class DatabaseConfigTestRequestHandler: IEnvelopeHandler
{
    private readonly JsonMessagePacker messagePacker = new JsonMessagePacker();

    public bool CanHandleMessage(Envelope envelope)
    {
        return envelope.Contains<DatabaseConfigTestRequest>();
    }

    /// <summary>
    /// Tests the database connection data given in the request
    /// </summary>
    public EnvelopeHandlingResult Handle(Envelope envelope)
    {
        var configResponse = TestConfigFromRequest(envelope);
        
        var responseMessage = messagePacker.Pack(configResponse);
        var responseEnvelope = Envelope.WithMessage<DatabaseConfigTestResponse>(responseMessage);
        return new EnvelopeHandlingResult().Containing(responseEnvelope);
    }

    private DatabaseConfigTestResponse TestConfigFromRequest(Envelope envelope)
    {
        var configResponse = new DatabaseConfigTestResponse();
        var configTestRequest = messagePacker.UnpackAs<DatabaseConfigTestRequest>(envelope.Message);
        // Runs synchronously; Handle waits until the connection attempt succeeds or fails.
        var configCheckResult = CheckDatabaseConfig(configTestRequest);

        if (configCheckResult.ResultType == ConfigCheckResultType.Success)
        {
            configResponse.AsSuccess().WithMessage("Datenbankverbindung erfolgreich getestet");
        }
        else
        {
            // The failure text is the fixed prefix followed by the check's message, usually the
            // driver's exception text.
            configResponse.AsFailure().WithMessage("Datenbankverbindung konnte nicht hergestellt werden. " + 
                (configCheckResult?.Message ?? "Unbekannter Fehler"));    
        }

        return configResponse;
    }

    [ExcludeFromCodeCoverage]
    protected virtual void TryOpenConnection(DatabaseConfigTestRequest configTestRequest)
    {
        // Uses the same five key names that DatabaseConfigSaveRequestHandler writes through
        // IConfigSaver.
        var configGetter = new StaticDataConfigProvider(
            new Dictionary<string, object>
            {
                { "DbDataSourceName", configTestRequest.DbDataSourceName },
                { "DbUsername", configTestRequest.DbUsername },
                { "DbPassword", configTestRequest.DbPassword },
                { "DbDatabaseName", configTestRequest.DbDatabaseName },
                { "DbPrincipalName", configTestRequest.DbPrincipalName }
            });

        var odbcConnector = new Connector(configGetter);
        // Only opening is tested; the connection is closed again when the method returns.
        using var connection = odbcConnector.Connection();
        connection.Open();
    }
    
    private ConfigCheckResult CheckDatabaseConfig(DatabaseConfigTestRequest configTestRequest)
    {
        try
        {
            // Success means only that TryOpenConnection returned without throwing; nothing else is
            // checked.
            TryOpenConnection(configTestRequest);
            return ConfigCheckResult.Success();
        }
        catch (Exception ex)
        {
            // Any exception, including an ODBC driver or login error, becomes a failure result
            // with that exception's message.
            return ConfigCheckResult.Failure(ex.Message);
        }
    }
}
