/*
 * Forwards log events to the E-Sales logging API through a logging connector held in the service
 * resolver, guarded by a shared flag. The flag starts set, so Send drops events until
 * RegisterLoggingApiConnector has registered a connector and cleared it. When a log call is
 * rejected as unauthorized, Send sets the flag, re-registers and retries once. Failures are
 * reported as local error log events instead of being thrown.
 */
using Gartenia.VelroNex.Core.ESales;
using Gartenia.VelroNex.Core.ESales.Api;
using Gartenia.ESales.ApiConnector.Protocols.LoggingApi;
using Gartenia.Util.Events;
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;

namespace Gartenia.VelroNex.WorkerService.Logging;

public static class LogEventESalesApiSender
{
    /// <summary>
    /// Shared static state. It is read by Send and set by both send paths and by registration.
    /// While it is true, Send returns without logging.
    /// </summary>
    public static bool ReauthenticationIsRequired { get; set; } = true;

    /// <summary>
    /// Declared async void, so callers fire and forget. Every exception is handled inside, because
    /// none could reach a caller.
    /// </summary>
    public static async void Send(LogEvent logEvent)
    {
        try
        {
            if (ReauthenticationIsRequired)
            {
                return;
            }

            // Optional resolve: if no logging connector is registered, the event is dropped.
            var loggingApiConnector = ServiceResolver.ResolveOptional<ILoggingApiConnector>();
            if (loggingApiConnector != null)
            {
                await loggingApiConnector.Log(logEvent);
            }
        }
        catch (UnauthorizedLogRequestException)
        {
            // Set before re-registering, because RegisterLoggingApiConnector only does its work
            // while the flag is set.
            ReauthenticationIsRequired = true;

            // Try to re-register an updated logging api connector
            await RegisterLoggingApiConnector();

            // Retry to log on exeception
            RetrySendOnUnauthorizedException(logEvent);
        }
        catch
        {
            // ignored
        }
    }

    /// <summary>
    /// Does nothing while the flag is clear. If the provider yields no connector, the flag stays
    /// set and Send keeps dropping events. Exceptions go to LogException.
    /// </summary>
    public static async Task RegisterLoggingApiConnector()
    {
        try
        {
            // When the auth token is invalid try to re-register the properly registered instance
            if (ReauthenticationIsRequired)
            {
                var garteniaEsalesApiConnectorProvider = ServiceResolver.ResolveRequired<IGarteniaESalesApiConnectorProvider>();
                var garteniaEsalesApiConnector = await garteniaEsalesApiConnectorProvider.Get();

                if (garteniaEsalesApiConnector != null)
                {
                    ServiceResolver.RegisterSingleton<ILoggingApiConnector, LoggingApiConnector>(
                        garteniaEsalesApiConnector);
                    ReauthenticationIsRequired = false;
                }
            }
        }
        catch (Exception ex)
        {
            // Suppress all exceptions
            LogException($"Could not register ESALES Api logger instance. {ex.Message}");
        }
    }

    /// <summary>
    /// Resolves whichever logging connector is registered, without checking the flag, so it retries
    /// even if re-registration failed. A second failure sets the flag again and is reported
    /// locally, with no further retry.
    /// </summary>
    private static async void RetrySendOnUnauthorizedException(LogEvent logEvent)
    {
        try
        {
            var loggingApiConnector = ServiceResolver.ResolveOptional<ILoggingApiConnector>();
            if (loggingApiConnector != null)
            {
                await loggingApiConnector.Log(logEvent);
            }
        }
        catch (Exception ex)
        {
            // Mark as reauthentication needed
            ReauthenticationIsRequired = true;

            // Suppress all exceptions
            LogException($"Could not log to ESALES Api: {ex.Message}");
        }
    }

    /// <summary>
    /// Raises an Error-level event concerning "ESALES API Logger" through the event dispatcher
    /// instead of throwing.
    /// </summary>
    private static void LogException(string message)
    {
        // Suppress all exceptions by raising them as simple log event errors
        ServiceResolver.ResolveRequired<IEventDispatcher<LogEvent>>()?.Signal(Log
            .From(typeof(LogEventESalesApiSender))
            .As(LogLevel.Error)
            .Concerning("ESALES API Logger")
            .Stating(message)
            .Raise()
        );
    }
}
