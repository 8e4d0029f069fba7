/*
 * Sent after each received part of a divided reply; T names the reply type.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.VelroNex.Protocol.Messages.Api;

namespace Gartenia.VelroNex.Protocol.Messages.Signaling;

[ExcludeFromCodeCoverage]
public class ContinuationIndication<T>: Message
    where T : Message
{
}
