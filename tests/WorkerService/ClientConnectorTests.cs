/*
 * Tests the service's handling of client connections over named pipes. A client of another major
 * version is refused and cut off. A connection raises ConnectionClosed exactly once, whether the
 * client leaves or the service ends it. Connect builds a private pipe pair with a ClientHandler on
 * the server end and a framed message connection on the client end, and counts closings through
 * the event.
 */
using System.IO.Pipes;
using Gartenia.Util.Timing;
using Gartenia.VelroNex.Protocol.Messages;
using Gartenia.VelroNex.Protocol.Messages.Api;
using Gartenia.VelroNex.Protocol.Messages.Connection;
using Gartenia.VelroNex.Protocol.Transport;
using Gartenia.VelroNex.Protocol.Transport.Packing;
using Gartenia.VelroNex.WorkerService.ConnectionHandling;

namespace Gartenia.VelroNex.Tests.WorkerService;

[Collection("Service")]
public class ClientConnectorTests
{
    /// <summary>
    /// The service's own assembly version, sent in the handshake so that the request is accepted.
    /// </summary>
    private static readonly Version ServiceVersion = typeof(ClientConnector).Assembly.GetName().Version!;

    [Fact]
    public void AClientOfAnotherVersionIsRefusedAndDisconnected()
    {
        using var client = new PipeClient();

        // Adding one to the major version makes the versions differ. The response reports Failure
        // and the pipe is then closed, so the next read throws.
        var response = client.Ask<ConnectionResponse>(new ConnectionRequest { ClientVersion = new Version(ServiceVersion.Major + 1, 0, 0) });

        Assert.Equal(RequestResultType.Failure, response.ResultType);
        Assert.ThrowsAny<Exception>(() => client.Connection.ReadMessage<ConnectionResponse>());
    }

    [Fact]
    public void TheConnectionIsClosedOnceWhetherTheClientLeavesOrTheServiceEndsIt()
    {
        // A client that leaves before its handshake must still close the handler.
        var (handler, client, closings) = Connect(handshake: false);
        client.Dispose();
        Assert.True(ConditionAwaiter.WaitUntil(() => closings() > 0, TimeSpan.FromSeconds(10)), "a client that left before its connection request");

        (handler, client, closings) = Connect(handshake: true);
        client.Dispose();
        Assert.True(ConditionAwaiter.WaitUntil(() => closings() > 0, TimeSpan.FromSeconds(10)), "a client that left after its connection request");
        // The pause gives a second closing time to appear, and the count must stay at one.
        Thread.Sleep(500);
        Assert.Equal(1, closings());

        (handler, client, closings) = Connect(handshake: true);
        // Here the service ends the connection while the client stays open. The client is disposed
        // only after the count is checked, so its disposal cannot be mistaken for the closing.
        handler.TerminateConnection();
        Thread.Sleep(500);
        Assert.Equal(1, closings());
        client.Dispose();
    }

    /// <summary>
    /// A client handler as the connector makes one, on a pipe of its own, with its client end.
    /// </summary>
    private static (ClientHandler, PipeStreamConnection<Message>, Func<int>) Connect(bool handshake)
    {
        // A new GUID in the pipe name keeps each call's pipe apart from the service's pipe and
        // from the pipes of earlier calls.
        var pipeName = $"{nameof(ClientConnectorTests)}-{Guid.NewGuid():N}";
        var server = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        // The client connects first, so this single thread needs no concurrent accept, and
        // WaitForConnection then returns for the client already there.
        pipe.Connect(10000);
        server.WaitForConnection();
        var client = new FramedPipeStreamConnection<Message>(pipe, new EnvelopedMessagePacker(new JsonMessagePacker(), new JsonEnvelopePacker<Envelope>()));
        var handler = new ClientHandler(server);
        var closed = 0;
        // The count uses Interlocked because the event may fire on another thread, and the
        // returned Func reads it with Volatile.Read.
        handler.ConnectionClosed += (_, _) => Interlocked.Increment(ref closed);
        if (handshake)
        {
            // With a handshake, the client sends the matching version and waits for Success, so
            // the handler is past its connection request when it is returned.
            client.WriteMessage(new ConnectionRequest { ClientVersion = ServiceVersion });
            Assert.Equal(RequestResultType.Success, client.ReadMessage<ConnectionResponse>().ResultType);
        }
        return (handler, client, () => Volatile.Read(ref closed));
    }
}
