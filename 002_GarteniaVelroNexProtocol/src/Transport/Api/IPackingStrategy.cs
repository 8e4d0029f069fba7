/*
 * Turns a message into bytes, and bytes back into a requested message type.
 */
namespace Gartenia.VelroNex.Protocol.Transport.Api;

public interface IPackingStrategy<TMessage>
{
    byte[] Pack<T>(T message)
        where T : TMessage;

    T UnpackAs<T>(byte[] data)
        where T : TMessage;
}
