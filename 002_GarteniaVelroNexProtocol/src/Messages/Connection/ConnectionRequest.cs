/*
 * Opening request carrying the client's version, which the server compares before it accepts the
 * connection.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.VelroNex.Protocol.Messages.Api;

namespace Gartenia.VelroNex.Protocol.Messages.Connection;

[ExcludeFromCodeCoverage]
public class ConnectionRequest : Message
{
    public required Version ClientVersion { get; init; }
}
