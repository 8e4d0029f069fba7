/*
 * Packs a message in two layers. The inner packer serializes the message, the result is wrapped in
 * an envelope named after its type, and the outer packer serializes that envelope. Unpacking
 * reverses these steps and checks the type name before the body is touched.
 */
using Gartenia.VelroNex.Protocol.Exceptions;
using Gartenia.VelroNex.Protocol.Messages;
using Gartenia.VelroNex.Protocol.Messages.Api;

namespace Gartenia.VelroNex.Protocol.Transport.Packing;

public class EnvelopedMessagePacker : Api.IPackingStrategy<Message>
{
    private readonly Api.IPackingStrategy<Message> messagePacker;

    private readonly Api.IPackingStrategy<Envelope> envelopePacker;

    public EnvelopedMessagePacker(Api.IPackingStrategy<Message> messagePacker, Api.IPackingStrategy<Envelope> envelopePacker)
    {
        this.messagePacker = messagePacker;
        this.envelopePacker = envelopePacker;
    }

    public byte[] Pack<T>(T message)
        where T : Message
    {
        var packedMessage = this.messagePacker.Pack(message);
        // The name comes from the static type T, not the runtime type, so a message passed as its
        // base type is labelled with that base type.
        var envelope = Envelope.WithMessage<T>(packedMessage);
        return this.envelopePacker.Pack(envelope);
    }

    public T UnpackAs<T>(byte[] packedEnvelope)
        where T : Message
    {
        var envelope = this.envelopePacker.UnpackAs<Envelope>(packedEnvelope);
        // Requires an exact name match, so asking for a base class of the sent type fails here
        // instead of deserializing.
        if (envelope.Contains<T>())
        {
            return this.messagePacker.UnpackAs<T>(envelope.Message);
        }

        // Errors from either inner packer are not caught here and reach the caller unchanged.
        throw ProtocolException.ForMessageUnpackingFailed("Envelope did not contain expected message");
    }
}
