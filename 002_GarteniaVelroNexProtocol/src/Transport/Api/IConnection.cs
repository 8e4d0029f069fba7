/*
 * Reads and writes typed messages over a connection, which is disposed when done.
 */
namespace Gartenia.VelroNex.Protocol.Transport.Api;

public interface IConnection<TMessage> : IDisposable
{
    T ReadMessage<T>()
        where T : TMessage;

    void WriteMessage<T>(T message)
        where T : TMessage;
}
