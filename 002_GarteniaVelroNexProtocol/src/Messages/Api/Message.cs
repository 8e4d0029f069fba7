/*
 * Abstract root that every packer and connection constraint requires of payload types.
 */
namespace Gartenia.VelroNex.Protocol.Messages.Api;

public abstract class Message
{
    protected Message()
    {
    }
}
