/*
 * Tests the configuration requests in two ways. Requests that change state go over a real pipe
 * connection to the fixture's listener. Read-only requests are handled by calling their handler
 * classes directly on packed envelopes. Connect makes the ConnectionRequest that the service
 * expects before any other request. Ask and Within limit each pipe read to 30 seconds. Wrap and
 * Reply pack a message into an envelope and unpack the handler's answer, asserting its type. Tests
 * that change the settings file or portal switches put the old values back in finally blocks,
 * because the fixture is shared across the collection.
 */
using System.Text.Json;
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;
using Gartenia.VelroNex.Protocol.Messages;
using Gartenia.VelroNex.Protocol.Messages.Api;
using Gartenia.VelroNex.Protocol.Messages.Config;
using Gartenia.VelroNex.Protocol.Messages.Connection;
using Gartenia.VelroNex.Protocol.Messages.Jobs;
using Gartenia.VelroNex.Protocol.Messages.Logs;
using Gartenia.VelroNex.Protocol.Messages.Signaling;
using Gartenia.VelroNex.Protocol.Transport.Packing;
using Gartenia.VelroNex.WorkerService.Config;
using Gartenia.VelroNex.WorkerService.Config.Api;
using Gartenia.VelroNex.WorkerService.ConnectionHandling;
using Gartenia.VelroNex.WorkerService.Logging.Api;
using Gartenia.VelroNex.WorkerService.MessageHandling.Api;
using Gartenia.VelroNex.WorkerService.MessageHandling.Config;
using Gartenia.VelroNex.WorkerService.MessageHandling.Messages.Jobs;
using Gartenia.VelroNex.WorkerService.MessageHandling.Messages.Logs;

namespace Gartenia.VelroNex.Tests.WorkerService;

/// <summary>
/// The requests of a configuration client: those that change something through the pipe and
/// ClientHandler, those that only read through their handler.
/// </summary>
[Collection("Service")]
public class PipeRequestTests
{
    /// <summary>
    /// The client sends the service assembly's own version in its ConnectionRequest.
    /// </summary>
    private static readonly Version ServiceVersion = typeof(ClientConnector).Assembly.GetName().Version!;

    /// <summary>
    /// One packer serves both Wrap and Reply, so requests and answers use the same JSON form.
    /// </summary>
    private readonly JsonMessagePacker packer = new();

    [Fact]
    public void TheServiceClosesTheConnectionWithoutConnectionRequestFirstAndOnDisconnect()
    {
        using var refused = new PipeClient();
        // No ConnectionRequest came first, so the service closes the pipe; the read then fails and
        // its task ends faulted.
        Assert.True(Within(refused, () => refused.Ask<CheckConfigCompleteResponse>(new CheckConfigCompleteRequest())).IsFaulted);

        using var client = Connect();
        // After the disconnect indication, the next read fails in the same way.
        client.Connection.WriteMessage(new DisconnectIndication());
        Assert.True(Within(client, () => client.Connection.ReadMessage<CheckConfigCompleteResponse>()).IsFaulted);
    }

    [Fact]
    public void SavedApiAndDatabaseSettingsGoToTheSettingsFile()
    {
        // The file as it was before the test, so that finally can save those values back.
        var original = File.ReadAllText(ConfigFileHelper.GetAppSettingsFilePath());
        using var client = Connect();
        try
        {
            var api = Ask<ConfigSaveResponse>(client, new ApiConfigSaveRequest { ApiBaseUrl = "http://localhost:5080/", ApiToken = "saved-token" });
            var db = Ask<ConfigSaveResponse>(client, new DatabaseConfigSaveRequest
                { DbDataSourceName = "saved-dsn", DbUsername = "saved-user", DbPassword = "saved-pwd", DbDatabaseName = "saved-db", DbPrincipalName = "saved-principal" });

            // Both answers are compared at once as a tuple, so either failure shows in one
            // message.
            Assert.Equal((RequestResultType.Success, RequestResultType.Success), (api.ResultType, db.ResultType));
            Assert.Equal(new Dictionary<string, string>
                {
                    ["ApiBaseUrl"] = "http://localhost:5080/", ["ApiToken"] = "saved-token", ["DbDataSourceName"] = "saved-dsn", ["DbUsername"] = "saved-user",
                    ["DbPassword"] = "saved-pwd", ["DbDatabaseName"] = "saved-db", ["DbPrincipalName"] = "saved-principal"
                },
                JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(ConfigFileHelper.GetAppSettingsFilePath())));
        }
        finally
        {
            // The old values are saved back through the same two requests, so the service and the
            // file both end up as before.
            var settings = JsonSerializer.Deserialize<Dictionary<string, string>>(original)!;
            Ask<ConfigSaveResponse>(client, new ApiConfigSaveRequest { ApiBaseUrl = settings["ApiBaseUrl"], ApiToken = settings["ApiToken"] });
            Ask<ConfigSaveResponse>(client, new DatabaseConfigSaveRequest
            {
                DbDataSourceName = settings["DbDataSourceName"], DbUsername = settings["DbUsername"], DbPassword = settings["DbPassword"],
                DbDatabaseName = settings["DbDatabaseName"], DbPrincipalName = settings["DbPrincipalName"]
            });
        }
    }

    [Fact]
    public void SuspensionResumptionAndASingleBaseDataRunAreSwitchedInThePortal()
    {
        // The switch values before the test, so that finally can restore them.
        var (transmitData, transmitBaseData) = (StandIns.PortalSwitch("transmitData"), StandIns.PortalSwitch("transmitBaseData"));
        using var client = Connect();
        try
        {
            // Each indication is answered with the resulting execution settings, and the matching
            // portal switch is read to see that it followed.
            var suspended = Ask<CurrentServiceExecutionConfigResponse>(client, new JobExecutionSuspensionRequiredIndication());
            Assert.False(suspended.ExecuteJobs);
            Assert.Equal("0", StandIns.PortalSwitch("transmitData"));

            var resumed = Ask<CurrentServiceExecutionConfigResponse>(client, new JobExecutionResumptionRequiredIndication());
            Assert.True(resumed.ExecuteJobs);
            Assert.Equal("1", StandIns.PortalSwitch("transmitData"));

            var baseData = Ask<CurrentServiceExecutionConfigResponse>(client, new SingleBaseDataJobExecutionRequiredIndication());
            Assert.True(baseData.ExecuteBaseDataJobWithNextCycle);
            Assert.Equal("1", StandIns.PortalSwitch("transmitBaseData"));
        }
        finally
        {
            // The switches go back to what they were, also when a step above failed.
            var serviceConfig = ServiceResolver.ResolveRequired<IServiceConfig>();
            // "1" maps to true, so a switch that was "0" or null before the test is restored as
            // false.
            serviceConfig.SetConfigValue("ExecuteJobs", transmitData == "1");
            serviceConfig.SetConfigValue("ExecuteBaseDataJobWithNextCycle", transmitBaseData == "1");
            serviceConfig.Save();
        }
    }

    [Fact]
    public void ConnectionTestsSucceedWithTheStandInsValuesAndFailWithWrongOnes()
    {
        // Local helpers call the handlers directly, without the pipe; only the token or the DSN
        // differs between the good case and the bad case.
        ApiConfigTestResponse Api(string token) => Reply<ApiConfigTestResponse>(new ApiConfigTestRequestHandler(),
            Wrap(new ApiConfigTestRequest { ApiBaseUrl = ServiceFixture.ApiBaseUrl, ApiToken = token }));
        DatabaseConfigTestResponse Db(string dsn) => Reply<DatabaseConfigTestResponse>(new DatabaseConfigTestRequestHandler(),
            Wrap(new DatabaseConfigTestRequest { DbDataSourceName = dsn, DbUsername = "talvalix", DbPassword = "talvalix", DbDatabaseName = "dba", DbPrincipalName = "dba" }));

        Assert.Equal(RequestResultType.Success, Api(ServiceFixture.ApiToken).ResultType);
        Assert.Equal(RequestResultType.Failure, Api("wrong-token").ResultType);
        Assert.Equal(RequestResultType.Success, Db(ServiceFixture.DataSourceName).ResultType);
        var wrongDsn = Db("no-such-dsn");
        Assert.Equal(RequestResultType.Failure, wrongDsn.ResultType);
        // The ODBC driver manager's error for an unknown DSN comes back as the only message.
        Assert.Contains("Data source name not found", wrongDsn.Messages.Single());
    }

    [Fact]
    public void ReadsAnswerWithTheServicesState()
    {
        Assert.Equal(RequestResultType.Success,
            Reply<CheckConfigCompleteResponse>(new CheckConfigCompleteRequestHandler(), Wrap(new CheckConfigCompleteRequest())).ResultType);

        var appConfig = Reply<CurrentApplicationConfigResponse>(new CurrentApplicationConfigRequestHandler(), Wrap(new CurrentApplicationConfigRequest()));
        Assert.Equal((ServiceFixture.ApiBaseUrl, ServiceFixture.ApiToken, ServiceFixture.DataSourceName, "dba", false),
            (appConfig.ApiConfig.ApiBaseUrl, appConfig.ApiConfig.ApiToken, appConfig.DatabaseConfig.DbDataSourceName, appConfig.DatabaseConfig.DbPrincipalName,
             appConfig.PendingConfigChanges));

        // Load runs first, so the answer is compared with the portal switches as they are now,
        // after earlier tests may have changed them.
        ServiceResolver.ResolveRequired<IServiceConfig>().Load();
        var execution = Reply<CurrentServiceExecutionConfigResponse>(new CurrentServiceExecutionConfigRequestHandler(), Wrap(new CurrentServiceExecutionConfigRequest()));
        Assert.Equal((StandIns.PortalSwitch("transmitData") == "1", StandIns.PortalSwitch("transmitBaseData") == "1"), (execution.ExecuteJobs, execution.ExecuteBaseDataJobWithNextCycle));

        var collector = ServiceResolver.ResolveRequired<ILogEventCollector>();
        // The count before the loop, since the shared collector already holds warnings from
        // earlier tests.
        var warnings = collector.GetLogEventCollection(LogLevel.Warning).Count;
        // 150 events are more than one page of 100, so at least one continuation is needed.
        for (var i = 0; i < 150; i++)
        {
            collector.OnLogEventOccured(Log.From(GetType()).As(LogLevel.Warning).Concerning(nameof(PipeRequestTests)).Stating($"{i}").Raise());
        }
        Assert.Equal(warnings + 150, Reply<LogStatisticsResponse>(new LogStatisticsRequestHandler(), Wrap(new LogStatisticsRequest())).WarningMessageCount);

        var logs = new RecentLogsRequestHandler();
        var parts = new List<RecentLogsResponse> { Reply<RecentLogsResponse>(logs, Wrap(new RecentLogsRequest())) };
        // The same handler instance answers each continuation, as the next page follows on from
        // the previous reply.
        while (!parts[^1].EndOfTransmission)
        {
            parts.Add(Reply<RecentLogsResponse>(logs, Wrap(new ContinuationIndication<RecentLogsResponse>())));
        }
        // Every part except the last is full. For example, 150 own events plus 30 earlier ones
        // give pages of 100 and 80.
        Assert.All(parts[..^1], part => Assert.Equal(100, part.LogEvents.Count));
        Assert.InRange(parts[^1].LogEvents.Count, 1, 100);
        // Filtering by this test's module leaves its 150 messages, which must appear in the order
        // they were raised.
        Assert.Equal(Enumerable.Range(0, 150).Select(i => $"{i}"),
            parts.SelectMany(part => part.LogEvents).Where(logEvent => logEvent.Module == nameof(PipeRequestTests)).Select(logEvent => logEvent.Message));

        var jobs = new JobStatusRequestHandler();
        // Three replies from one handler: the first two leave the transmission open, the third
        // ends it, and each names a different job.
        var statuses = new[]
        {
            Reply<JobStatusResponse>(jobs, Wrap(new JobStatusRequest())),
            Reply<JobStatusResponse>(jobs, Wrap(new ContinuationIndication<JobStatusResponse>())),
            Reply<JobStatusResponse>(jobs, Wrap(new ContinuationIndication<JobStatusResponse>()))
        };
        Assert.Equal([false, false, true], statuses.Select(status => status.EndOfTransmission));
        Assert.Equal(3, statuses.Select(status => status.JobIdentifier).Distinct().Count());
    }

    private static PipeClient Connect()
    {
        var client = new PipeClient();
        // A refused handshake fails here, before the test uses the client.
        Assert.Equal(RequestResultType.Success, Ask<ConnectionResponse>(client, new ConnectionRequest { ClientVersion = ServiceVersion }).ResultType);
        return client;
    }

    /// <summary>
    /// Result rethrows a failed read wrapped in an AggregateException.
    /// </summary>
    private static TResponse Ask<TResponse>(PipeClient client, Message request) where TResponse : Message =>
        Within(client, () => client.Ask<TResponse>(request)).Result;

    /// <summary>
    /// Reads on a pool thread: a request the service leaves unanswered fails the test after 30 s
    /// instead of blocking the run; closing the client ends the blocked read.
    /// </summary>
    private static Task<T> Within<T>(PipeClient client, Func<T> read)
    {
        // Task.Run moves the blocking read off the test thread, so the wait below can time out.
        var reading = Task.Run(read);
        // WaitAny returns -1 when the timeout passes without the read finishing.
        if (Task.WaitAny([reading], TimeSpan.FromSeconds(30)) < 0)
        {
            client.Dispose();
            Assert.Fail("The service did not answer within 30 s");
        }
        return reading;
    }

    private Envelope Wrap<T>(T message) where T : Message => Envelope.WithMessage<T>(packer.Pack(message));

    private T Reply<T>(IEnvelopeHandler handler, Envelope request) where T : Message
    {
        var response = handler.Handle(request).ResponseEnvelope;
        // On a wrong answer type, the failure message names the type that actually came back.
        Assert.True(response.Contains<T>(), response.MessageType);
        return packer.UnpackAs<T>(response.Message);
    }
}
