/*
 * Empty request whose type name alone asks for log statistics.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.VelroNex.Protocol.Messages.Api;

namespace Gartenia.VelroNex.Protocol.Messages.Logs;

[ExcludeFromCodeCoverage]
public class LogStatisticsRequest : Message
{
}
