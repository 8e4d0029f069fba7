/*
 * Asynchronously forwards a single log event; callers await its completion.
 */
using Gartenia.Util.Logging;

namespace Gartenia.VelroNex.Core.ESales.Api;

public interface ILoggingApiConnector
{
    Task Log(LogEvent logEvent);
}
