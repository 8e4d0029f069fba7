/*
 * Shows both ends of the pipe protocol: a server that answers a version handshake and sends recent
 * logs in parts, and a client that connects, checks the handshake, collects every log part and
 * then disconnects. The client writes enveloped messages. The server reads them as bare envelopes,
 * checks the type name, and unpacks a body with the inner packer only when it needs the contents.
 * Replies go back through the enveloped packer, which the client unpacks straight into the
 * expected type. ServerSide must be waiting before ClientSide connects, and both must keep the
 * same request, reply and continuation order, or one side blocks on a read.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO.Pipes;
using Gartenia.VelroNex.Protocol.Transport;
using Gartenia.VelroNex.Protocol.Transport.Api;
using Gartenia.VelroNex.Protocol.Transport.Packing;
using Gartenia.VelroNex.Protocol.Messages;
using Gartenia.VelroNex.Protocol.Messages.Api;
using Gartenia.VelroNex.Protocol.Messages.Connection;
using Gartenia.VelroNex.Protocol.Messages.Logs;
using Gartenia.VelroNex.Protocol.Messages.Signaling;
using Gartenia.Util.Logging;

namespace Gartenia.VelroNex.Protocol.Documentation;

[ExcludeFromCodeCoverage]
internal class Example
{
    // Other systems have no remote pipes and accept only "." (this machine) as server name.
    private static readonly string SERVER_NAME = OperatingSystem.IsWindows() ? "localhost" : ".";

    /// <summary>
    /// Client and server must use this exact name to reach the same pipe.
    /// </summary>
    private const string PIPE_NAME = "Gartenia.VelroNex.Svc.NamedPipe";

    /// <summary>
    /// Packs message bodies only; the server also uses it to unpack the body of a ConnectionRequest
    /// taken from an envelope.
    /// </summary>
    private readonly IPackingStrategy<Message> messagePacker = new JsonMessagePacker();
    
    private readonly IPackingStrategy<Envelope> envelopePacker = new JsonEnvelopePacker<Message>();
    
    private readonly IPackingStrategy<Message> envelopedMessagePacker;

    public Example()
    {
        // Built here rather than in a field initializer because it needs the other two instance
        // fields, which C# initializers may not reference.
        this.envelopedMessagePacker = new EnvelopedMessagePacker(this.messagePacker, this.envelopePacker);
    }

    public async Task ServerSide()
    {
        // A maximum instance count of -1 allows as many server instances as the system permits;
        // message mode keeps each written message as one pipe message.
        var pipeStream = new NamedPipeServerStream(PIPE_NAME, PipeDirection.InOut, -1,
            PipeTransmissionMode.Message, PipeOptions.Asynchronous);

        // Both connections wrap the same pipe stream. Reads use the bare envelope packer so the
        // type can be checked before unpacking, and writes use the enveloped packer. Disposing
        // either one closes the pipe for both.
        IConnection<Envelope> serverSideInboundConnection = new PipeStreamConnection<Envelope>(pipeStream, this.envelopePacker);
        IConnection<Message> serverSideOutboundConnection = new PipeStreamConnection<Message>(pipeStream, this.envelopedMessagePacker);
        
        // Nothing can be read or written until a client has connected.
        await pipeStream.WaitForConnectionAsync();

        // Serves the client's requests one after another, until it says it disconnects.
        var messageEnvelope = serverSideInboundConnection.ReadMessage<Envelope>();

        // Any message type other than the two handled below is skipped, and the next envelope is
        // read.
        while (!messageEnvelope.Contains<DisconnectIndication>())
        {
            if (messageEnvelope.Contains<ConnectionRequest>())
            {
                var clientVersion = this.messagePacker.UnpackAs<ConnectionRequest>(messageEnvelope.Message).ClientVersion;

                if (clientVersion != new Version(1, 0, 0, 0))
                {
                    var failedConnectionResponse = new ConnectionResponse()
                        .AsFailure()
                        .WithMessage("Client and Service versions do not match")
                        .WithMessage("The connection has been closed");
                
                    serverSideOutboundConnection.WriteMessage(failedConnectionResponse);
                    serverSideInboundConnection.Dispose();
                    serverSideOutboundConnection.Dispose();
                
                    return;
                }

                var successfulConnectionResponse = new ConnectionResponse()
                    .AsSuccess()
                    .WithMessage("Connection established");

                serverSideOutboundConnection.WriteMessage(successfulConnectionResponse);
            }
            else if (messageEnvelope.Contains<RecentLogsRequest>())
            {
                // The list starts empty, so the first pass sends one response with no events and
                // EndOfTransmission already set.
                var allMessages = new List<LogEvent>();
                var maxMessagesPerMessage = 100;
                var doneTransmission = false;

                do
                {
                    // Each pass takes at most 100 events from the front; 250 events go out as
                    // parts of 100, 100 and 50, and only the 50-event part is marked as the end.
                    var messageCount = Math.Min(maxMessagesPerMessage, allMessages.Count);
                    var slice = allMessages.Slice(0, messageCount);

                    var recentEventsResponse = new RecentLogsResponse
                        { LogEvents = slice.ToList(), EndOfTransmission = false };

                    allMessages.RemoveRange(0, messageCount);

                    if (allMessages.Count == 0)
                    {
                        recentEventsResponse.EndOfTransmission = true;
                        doneTransmission = true;
                    }

                    serverSideOutboundConnection.WriteMessage(recentEventsResponse);

                    var gotContinuationSignal = false;

                    // After every part, including the last, the server waits for a continuation
                    // naming RecentLogsResponse. Any other message arriving meanwhile is read and
                    // dropped.
                    do
                    {
                        var inboundSignal = serverSideInboundConnection.ReadMessage<Envelope>();

                        if (inboundSignal.Contains<ContinuationIndication<RecentLogsResponse>>())
                        {
                            gotContinuationSignal = true;
                        }
                    }
                    while (!gotContinuationSignal);
                }
                while (!doneTransmission);
            }

            messageEnvelope = serverSideInboundConnection.ReadMessage<Envelope>();
        }

        serverSideInboundConnection.Dispose();
        serverSideOutboundConnection.Dispose();
    }

    public void ClientSide()
    {
        var connectionTimeout = 5000;

        var pipeStream =
            new NamedPipeClientStream(SERVER_NAME, PIPE_NAME, PipeDirection.InOut, PipeOptions.Asynchronous);
        
        // Other systems have no message mode; there each message is framed by its length, as the
        // service does.
        var clientConnection = OperatingSystem.IsWindows()
            ? new PipeStreamConnection<Message>(pipeStream, this.envelopedMessagePacker)
            : new FramedPipeStreamConnection<Message>(pipeStream, this.envelopedMessagePacker);

        // The timeout is in milliseconds; Connect throws if no server answers within it.
        pipeStream.Connect(connectionTimeout);
        if (OperatingSystem.IsWindows())
        {
            // Set after connecting, because PipeStreamConnection ends each read at the pipe's
            // message boundary, which needs message read mode.
            pipeStream.ReadMode = PipeTransmissionMode.Message;
        }

        var connectionRequest = new ConnectionRequest { ClientVersion = new Version(1, 0, 0, 0) };
        clientConnection.WriteMessage(connectionRequest);

        // Throws a ProtocolException if the envelope holds any other type; on failure, the first
        // text is the server's reason.
        var connectionResponse = clientConnection.ReadMessage<ConnectionResponse>();
        if (connectionResponse.ResultType == RequestResultType.Failure)
        {
            Console.WriteLine(connectionResponse.Messages.First());
            clientConnection.Dispose();
            return;
        }

        var allLogMessages = new List<LogEvent>();

        clientConnection.WriteMessage(new RecentLogsRequest());
        RecentLogsResponse recentLogsResponse;
        do
        {
            recentLogsResponse = clientConnection.ReadMessage<RecentLogsResponse>();
            allLogMessages.AddRange(recentLogsResponse.LogEvents);

            // Sent after every part, the final one included, because the server waits for it each
            // time before it reads the next request.
            clientConnection.WriteMessage(new ContinuationIndication<RecentLogsResponse>());
        }
        while (!recentLogsResponse.EndOfTransmission);

        clientConnection.WriteMessage(new DisconnectIndication());
        clientConnection.Dispose();
    }
}
