/*
 * Sends and receives one packed message per pipe message. A write packs the message, writes it in
 * one call and flushes. A read collects bytes until the pipe reports the message complete, then
 * unpacks them. Packing is left to the given strategy, and disposing the connection closes the
 * stream it wraps.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO.Pipes;
using Gartenia.VelroNex.Protocol.Messages.Api;

namespace Gartenia.VelroNex.Protocol.Transport;

public class PipeStreamConnection<TMessage>: Api.IConnection<TMessage>
{
    private readonly PipeStream dataStream;

    private readonly Api.IPackingStrategy<TMessage> messagePacker;

    public PipeStreamConnection(PipeStream dataStream, Api.IPackingStrategy<TMessage> messagePacker)
    {
        this.dataStream = dataStream;
        this.messagePacker = messagePacker;
    }

    [ExcludeFromCodeCoverage]
    public void Dispose()
    {
        // Closes the wrapped stream itself, so other connections built over the same stream stop
        // working as well.
        this.dataStream.Close();
        this.dataStream.Dispose();
        GC.SuppressFinalize(this);
    }

    public T ReadMessage<T>()
        where T : TMessage
    {
        var messageData = this.ReadMessageAsRawBytes();
        return this.messagePacker.UnpackAs<T>(messageData);
    }

    public void WriteMessage<T>(T message)
        where T : TMessage
    {
        var messageData = this.messagePacker.Pack(message);
        // The whole packed message goes out in one Write so that, in message mode, it arrives as a
        // single pipe message.
        this.dataStream.Write(messageData, 0, messageData.Length);
        this.dataStream.Flush();
    }

    [ExcludeFromCodeCoverage(Justification = "PipeStream cannot be mocked")]
    protected virtual bool IsMessageComplete(PipeStream dataStream) => dataStream.IsMessageComplete;

    private byte[] ReadMessageAsRawBytes()
    {
        var messageDataFragments = new List<byte>();

        do
        {
            // ReadByte returns -1 when no byte is available; such results are not added to the
            // data.
            var messageChunkRead = this.dataStream.ReadByte();
            if (messageChunkRead != -1)
            {
                messageDataFragments.Add((byte)messageChunkRead);
            }
        }
        while (!this.IsMessageComplete(this.dataStream));
        
        return messageDataFragments.ToArray();
    }
}
