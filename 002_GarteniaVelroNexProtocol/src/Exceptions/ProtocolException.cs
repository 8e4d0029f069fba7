/*
 * Holds every protocol error in one exception type. Each factory prefixes the given detail with
 * the failed stage, for example ForMessageUnpackingFailed("x") gives "Protocol message unpacking
 * failed: x".
 */
namespace Gartenia.VelroNex.Protocol.Exceptions;

public class ProtocolException : Exception
{
    public ProtocolException(string message)
        : base(message)
    {
    }

    public static ProtocolException ForEnvelopePackingFailed(string message) =>
        new("Protocol envelope packing failed: " + message);
    
    public static ProtocolException ForEnvelopeUnpackingFailed(string message) =>
        new("Protocol envelope unpacking failed: " + message);
    
    public static ProtocolException ForMessagePackingFailed(string message) =>
        new("Protocol message packing failed: " + message);

    public static ProtocolException ForMessageUnpackingFailed(string message) =>
        new("Protocol message unpacking failed: " + message);
}
