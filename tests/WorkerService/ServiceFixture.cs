using Gartenia.VelroNex.WorkerService;
using Gartenia.VelroNex.WorkerService.Config;
using Gartenia.VelroNex.WorkerService.ConnectionHandling;

namespace Gartenia.VelroNex.Tests.WorkerService;

/// <summary>
/// The service as the program joins it: its registrations (made by WindowsBackgroundService) and
/// its pipe listener, without the job loop, so each test runs the jobs it needs itself.
/// </summary>
public sealed class ServiceFixture : IDisposable
{
    private readonly CancellationTokenSource stop = new();

    public ClientConnector Connector { get; } = new();

    public ServiceFixture()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigFileHelper.GetAppSettingsFilePath())!);
        ConfigFileHelper.MakeSureAppSettingsFileExists();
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
