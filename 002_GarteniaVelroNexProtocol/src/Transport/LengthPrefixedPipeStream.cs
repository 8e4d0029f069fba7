using System.Buffers.Binary;
using System.IO.Pipes;

namespace Gartenia.VelroNex.Protocol.Transport;

/// <summary>
/// Frames messages on a byte-mode pipe, where the system knows no message boundaries: what is
/// written up to a Flush goes out as one message, preceded by its length (4 bytes, little endian).
/// Reading never goes past the end of the current message. The end of the stream ends a message.
/// </summary>
public class LengthPrefixedPipeStream : PipeStream
{
    private readonly PipeStream pipe;

    private readonly MemoryStream pendingMessage = new();

    private int remainingMessageBytes;

    public LengthPrefixedPipeStream(PipeStream pipe)
        : base(PipeDirection.InOut, 0)
    {
        this.pipe = pipe;
    }

    /// <summary>
    /// True once nothing of the current message is left to read.
    /// </summary>
    public bool IsAtMessageEnd => remainingMessageBytes == 0;

    public override int ReadByte()
    {
        var buffer = new byte[1];
        return Read(buffer, 0, 1) == 1 ? buffer[0] : -1;
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        if (IsAtMessageEnd && !TryReadMessageLength())
        {
            return 0;
        }
        var read = pipe.Read(buffer, offset, Math.Min(count, remainingMessageBytes));
        remainingMessageBytes = read == 0 ? 0 : remainingMessageBytes - read;
        return read;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        pendingMessage.Write(buffer, offset, count);
    }

    public override void Flush()
    {
        var message = new byte[4 + pendingMessage.Length];
        BinaryPrimitives.WriteInt32LittleEndian(message, (int)pendingMessage.Length);
        pendingMessage.ToArray().CopyTo(message, 4);
        pendingMessage.SetLength(0);
        pipe.Write(message, 0, message.Length);
        pipe.Flush();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            pipe.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// False at the end of the stream; a message of length 0 leaves the stream at its end too.
    /// </summary>
    private bool TryReadMessageLength()
    {
        var length = new byte[4];
        var filled = 0;
        while (filled < length.Length)
        {
            var read = pipe.Read(length, filled, length.Length - filled);
            if (read == 0)
            {
                return false;
            }
            filled += read;
        }
        remainingMessageBytes = BinaryPrimitives.ReadInt32LittleEndian(length);
        return remainingMessageBytes > 0;
    }
}
