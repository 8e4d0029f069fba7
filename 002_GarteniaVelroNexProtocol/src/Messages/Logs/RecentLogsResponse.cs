/*
 * One part of a recent-logs reply. The event list starts empty, and EndOfTransmission marks the
 * final part.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.VelroNex.Protocol.Messages.Api;
using Gartenia.Util.Logging;

namespace Gartenia.VelroNex.Protocol.Messages.Logs;

[ExcludeFromCodeCoverage]
public class RecentLogsResponse : Message, IDivisible
{
    public bool EndOfTransmission { get; set; }
    
    public List<LogEvent> LogEvents { get; set; } = new();
}
