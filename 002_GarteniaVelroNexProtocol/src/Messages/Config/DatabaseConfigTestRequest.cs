/*
 * Carries database settings to test; its own type name tells it apart when routing.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.VelroNex.Protocol.Messages.Api;

namespace Gartenia.VelroNex.Protocol.Messages.Config;

[ExcludeFromCodeCoverage]
public class DatabaseConfigTestRequest : DatabaseConfigMessage
{
}
