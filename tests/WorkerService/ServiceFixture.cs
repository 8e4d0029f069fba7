using Gartenia.VelroNex.WorkerService;
using Gartenia.VelroNex.WorkerService.Config;
using Gartenia.VelroNex.WorkerService.ConnectionHandling;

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
