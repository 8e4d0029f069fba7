/*
 * Asks for recent log events; the level filter defaults to LogLevel.All unless the sender sets it.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.VelroNex.Protocol.Messages.Api;
using Gartenia.Util.Logging;

namespace Gartenia.VelroNex.Protocol.Messages.Logs;

[ExcludeFromCodeCoverage]
public class RecentLogsRequest : Message
{
    public LogLevel LogLevelFilter { get; set; } = LogLevel.All;
}
