/*
 * Reports the outcome and texts of an API configuration test.
 */
using Gartenia.VelroNex.Protocol.Messages.Api;

namespace Gartenia.VelroNex.Protocol.Messages.Config;

public class ApiConfigTestResponse : ResultResponse
{
}
