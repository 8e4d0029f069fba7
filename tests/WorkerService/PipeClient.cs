/*
 * Connects to the service's named pipe on the local machine and wraps it in a framed connection
 * that packs each message as JSON inside a JSON envelope. Ask writes one request and blocks until
 * a reply of the expected type is read. Dispose closes the connection.
 */
using System.IO.Pipes;
using Gartenia.VelroNex.Protocol.Messages;
using Gartenia.VelroNex.Protocol.Messages.Api;
using Gartenia.VelroNex.Protocol.Transport;
using Gartenia.VelroNex.Protocol.Transport.Packing;

namespace Gartenia.VelroNex.Tests.WorkerService;

/// <summary>
/// A configuration client on the service's named pipe, framed as on this system.
/// </summary>
public sealed class PipeClient : IDisposable
{
    public PipeStreamConnection<Message> Connection { get; }

    public PipeClient()
    {
        var pipe = new NamedPipeClientStream(".", "Gartenia.VelroNex.Svc.NamedPipe", PipeDirection.InOut, PipeOptions.Asynchronous);
        pipe.Connect(10000);
        Connection = new FramedPipeStreamConnection<Message>(pipe, new EnvelopedMessagePacker(new JsonMessagePacker(), new JsonEnvelopePacker<Envelope>()));
    }

    public TResponse Ask<TResponse>(Message request) where TResponse : Message
    {
        // The dynamic cast binds the call to the request's runtime type instead of Message.
        Connection.WriteMessage((dynamic)request);
        return Connection.ReadMessage<TResponse>();
    }

    public void Dispose() => Connection.Dispose();
}
