/*
 * Counts of log messages for each level from debug to alert. Each is a plain int and stays zero
 * unless it is set.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.VelroNex.Protocol.Messages.Api;

namespace Gartenia.VelroNex.Protocol.Messages.Logs;

[ExcludeFromCodeCoverage]
public class LogStatisticsResponse : Message
{
    public int DebugMessageCount { get; set; }
    
    public int InfoMessageCount { get; set; }
    
    public int WarningMessageCount { get; set; }
    
    public int ErrorMessageCount { get; set; }
    
    public int CriticalMessageCount { get; set; }
    
    public int AlertMessageCount { get; set; }
}
