/*
 * Reply holding the current database and API settings and a pending-changes flag; all three are
 * required members that the initializer must set.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.VelroNex.Protocol.Messages.Api;

namespace Gartenia.VelroNex.Protocol.Messages.Config;
[ExcludeFromCodeCoverage]
public class CurrentApplicationConfigResponse : Message
{
    public required DatabaseConfigMessage DatabaseConfig { get; set; }
    
    public required ApiConfigMessage ApiConfig { get; set; }
    
    public required bool PendingConfigChanges { get; set; }
}
