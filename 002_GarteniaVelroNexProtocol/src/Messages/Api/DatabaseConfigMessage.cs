/*
 * Base for database configuration messages. All five connection fields are required init-only
 * members, so each must be set in the object initializer and cannot change afterwards.
 */
using System.Diagnostics.CodeAnalysis;

namespace Gartenia.VelroNex.Protocol.Messages.Api;

[ExcludeFromCodeCoverage]
public class DatabaseConfigMessage: Message
{
    public required string DbDataSourceName { get; init; }
    
    public required string DbUsername { get; init; }
    
    public required string DbPassword { get; init; }
    
    public required string DbDatabaseName { get; init; }
    
    public required string DbPrincipalName { get; init; }
}
