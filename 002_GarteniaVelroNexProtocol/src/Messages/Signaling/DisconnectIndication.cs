/*
 * Tells the server the client is finished; the server's read loop ends on it.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.VelroNex.Protocol.Messages.Api;

namespace Gartenia.VelroNex.Protocol.Messages.Signaling;

[ExcludeFromCodeCoverage]
public class DisconnectIndication : Message
{
}
