using Gartenia.VelroNex.Protocol.Messages.Api;
using Gartenia.VelroNex.Protocol.Messages.Connection;
using Gartenia.VelroNex.WorkerService.ConnectionHandling;

namespace Gartenia.VelroNex.Tests.WorkerService;

[Collection("Service")]
public class ClientConnectorTests
{
    private static readonly Version ServiceVersion = typeof(ClientConnector).Assembly.GetName().Version!;

    [Fact]
    public void AClientOfAnotherVersionIsRefusedAndDisconnected()
    {
        using var client = new PipeClient();

        var response = client.Ask<ConnectionResponse>(new ConnectionRequest { ClientVersion = new Version(ServiceVersion.Major + 1, 0, 0) });

        Assert.Equal(RequestResultType.Failure, response.ResultType);
        Assert.ThrowsAny<Exception>(() => client.Connection.ReadMessage<ConnectionResponse>());
    }
}
