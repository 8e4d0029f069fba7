/*
 * Empty request whose type name alone asks for job statuses.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.VelroNex.Protocol.Messages.Api;

namespace Gartenia.VelroNex.Protocol.Messages.Jobs;

[ExcludeFromCodeCoverage]
public class JobStatusRequest : Message
{
}
