using System.IO.Pipes;

namespace Gartenia.VelroNex.Protocol.Transport;

/// <summary>
/// A connection over a byte-mode pipe (systems other than Windows): messages are framed by
/// <see cref="LengthPrefixedPipeStream"/>. Both ends of a pipe must use it.
/// </summary>
public class FramedPipeStreamConnection<TMessage> : PipeStreamConnection<TMessage>
{
    public FramedPipeStreamConnection(PipeStream dataStream, Api.IPackingStrategy<TMessage> messagePacker)
        : base(new LengthPrefixedPipeStream(dataStream), messagePacker)
    {
    }

    protected override bool IsMessageComplete(PipeStream dataStream) => ((LengthPrefixedPipeStream)dataStream).IsAtMessageEnd;
}
