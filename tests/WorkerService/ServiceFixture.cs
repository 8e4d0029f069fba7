using Gartenia.Util.Servicing;
using Gartenia.VelroNex.WorkerService;
using Gartenia.VelroNex.WorkerService.Config;
using Gartenia.VelroNex.WorkerService.ConnectionHandling;
using Gartenia.VelroNex.WorkerService.Jobs;

namespace Gartenia.VelroNex.Tests.WorkerService;

/// <summary>
/// The service as the program joins it: its registrations (made by WindowsBackgroundService) and
/// its pipe listener, without the job loop, so each test runs the jobs it needs itself. Its
/// settings point at the two stand-ins (stubs/talvalix, stubs/esales), which must be running.
/// </summary>
public sealed class ServiceFixture : IDisposable
{
    public static readonly string ApiBaseUrl = Environment.GetEnvironmentVariable("ESALES_URL") ?? "http://127.0.0.1:5080/";

    public static readonly string ApiToken = Environment.GetEnvironmentVariable("ESALES_TOKEN") ?? "standin-token";

    public static readonly string DataSourceName = Environment.GetEnvironmentVariable("TALVALIX_DSN") ?? "talvalix";

    private readonly CancellationTokenSource stop = new();

    public ClientConnector Connector { get; } = new();

    public ServiceFixture()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigFileHelper.GetAppSettingsFilePath())!);
        File.WriteAllText(ConfigFileHelper.GetAppSettingsFilePath(), $$"""
            { "ApiBaseUrl": "{{ApiBaseUrl}}", "ApiToken": "{{ApiToken}}", "DbDataSourceName": "{{DataSourceName}}", "DbUsername": "talvalix",
              "DbPassword": "talvalix", "DbDatabaseName": "dba", "DbPrincipalName": "dba" }
            """);
        _ = new WindowsBackgroundService(Connector);
        Connector.StartListeningAsync(stop.Token);
    }

    /// <summary>
    /// Runs the registered job once, and fails the test unless it succeeds.
    /// </summary>
    public static void Run<TJob>() where TJob : Job
    {
        var result = ServiceResolver.ResolveRequired<TJob>().ExecuteNow(CancellationToken.None).Result;
        Assert.True(result.Type == JobResultType.Success, result.Message);
    }

    public void Dispose()
    {
        stop.Cancel();
        Connector.DisconnectAllClients();
    }
}

[CollectionDefinition("Service")]
public class ServiceCollection : ICollectionFixture<ServiceFixture>
{
}
