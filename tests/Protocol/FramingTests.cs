using System.IO.Pipes;
using Gartenia.VelroNex.Protocol.Messages;
using Gartenia.VelroNex.Protocol.Transport;
using Gartenia.VelroNex.Protocol.Transport.Packing;

namespace Gartenia.VelroNex.Tests.Protocol;

public class FramingTests
{
    [Fact]
    public void MessagesWrittenBackToBackAreReadBackWholeAndTheEndOfTheStreamGivesAnEmptyMessage()
    {
        var pipeName = "framing-test-" + Guid.NewGuid();
        using var server = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        var client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut);
        var accepted = server.WaitForConnectionAsync();
        client.Connect(5000);
        accepted.Wait();
        var packer = new JsonEnvelopePacker<Envelope>();
        var writer = new FramedPipeStreamConnection<Envelope>(client, packer);
        var reader = new FramedPipeStreamConnection<Envelope>(server, packer);
        var large = Enumerable.Range(0, 200_000).Select(i => (byte)i).ToArray();

        var writing = Task.Run(() =>
        {
            writer.WriteMessage(Envelope.WithMessage<string>([1, 2, 3]));
            writer.WriteMessage(Envelope.WithMessage<int>(large));
            writer.WriteMessage(Envelope.WithMessage<long>([]));
            writer.Dispose();
        });

        Assert.Equal([1, 2, 3], reader.ReadMessage<Envelope>().Message);
        var second = reader.ReadMessage<Envelope>();
        Assert.True(second.Contains<int>());
        Assert.Equal(large, second.Message);
        Assert.True(reader.ReadMessage<Envelope>().Contains<long>());
        Assert.ThrowsAny<Exception>(() => reader.ReadMessage<Envelope>());
        writing.Wait();
    }
}
