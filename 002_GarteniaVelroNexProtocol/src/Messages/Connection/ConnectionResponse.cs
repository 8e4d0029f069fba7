/*
 * Handshake reply; the result type says whether the connection was accepted.
 */
using Gartenia.VelroNex.Protocol.Messages.Api;

namespace Gartenia.VelroNex.Protocol.Messages.Connection;

public class ConnectionResponse : ResultResponse
{
}
