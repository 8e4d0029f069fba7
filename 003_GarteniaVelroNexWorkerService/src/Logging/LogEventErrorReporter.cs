/*
 * Feeds log events into a job report sender and sets that sender up from the E-Sales connector.
 * Until RegisterErrorReportSender has registered the sender, Collect finds none and drops the
 * event.
 */
using Gartenia.VelroNex.WorkerService.Reporting;
using Gartenia.VelroNex.WorkerService.Reporting.Api;
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;

namespace Gartenia.VelroNex.WorkerService.Logging;

public static class LogEventErrorReporter
{
    public static void Collect(LogEvent logEvent)
    {
        var reporter = ServiceResolver.ResolveOptional<IJobReportSender>();
        reporter?.AddReportLineFromEvent(logEvent);
    }

    /// <summary>
    /// Registers the task connector first, built on the E-Sales connector, and then the report
    /// sender. If the provider yields no connector, nothing is registered. Errors are reported as
    /// log events rather than thrown.
    /// </summary>
    public static async Task RegisterErrorReportSender()
    {
        try
        {
            var garteniaEsalesApiConnectorProvider = ServiceResolver.ResolveRequired<IGarteniaESalesApiConnectorProvider>();
            var garteniaEsalesApiConnector = await garteniaEsalesApiConnectorProvider.Get();

            if (garteniaEsalesApiConnector != null)
            {
                ServiceResolver.RegisterSingleton<Core.ESales.Api.ITaskApiConnector, Core.ESales.TaskApiConnector>(
                    garteniaEsalesApiConnector);
                ServiceResolver.RegisterSingleton<IJobReportSender, ESalesJobReportSender>();
            }
        }
        catch (Exception ex)
        {
            LogException($"Fehler bei Initialisierung der Fehlerbericht-Services: {ex.Message}");
        }
    }

    /// <summary>
    /// Signals an Error-level event concerning "Fehlerbericht" through the event dispatcher.
    /// </summary>
    private static void LogException(string message)
    {
        ServiceResolver.ResolveRequired<Util.Events.IEventDispatcher<LogEvent>>()?.Signal(Log
            .From(typeof(LogEventErrorReporter))
            .As(LogLevel.Error)
            .Concerning("Fehlerbericht")
            .Stating(message)
            .Raise()
        );
    }
}
