/*
 * Answers a LogStatisticsRequest with the number of collected log events for each of six levels,
 * Debug through Alert, taken from the log event collector. Nothing is read from the request beyond
 * its type.
 */
using Gartenia.VelroNex.Protocol.Messages;
using Gartenia.VelroNex.Protocol.Messages.Logs;
using Gartenia.VelroNex.Protocol.Transport.Packing;
using Gartenia.VelroNex.WorkerService.Logging.Api;
using Gartenia.VelroNex.WorkerService.MessageHandling.Api;
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;

namespace Gartenia.VelroNex.WorkerService.MessageHandling.Messages.Logs;

public class LogStatisticsRequestHandler : IEnvelopeHandler
{
    private readonly JsonMessagePacker messagePacker = new();

    public bool CanHandleMessage(Envelope envelope) => 
        envelope.Contains<LogStatisticsRequest>();

    public EnvelopeHandlingResult Handle(Envelope envelope)
    {
        // Resolved on each call instead of being held in a field.
        var logEventCollector = ServiceResolver.ResolveRequired<ILogEventCollector>();
        // Each count is the size of the collection the collector returns for that single level, so
        // the figures reflect the collector's contents at the moment of this call.
        var logStats = new LogStatisticsResponse
        {
            DebugMessageCount = logEventCollector.GetLogEventCollection(LogLevel.Debug).Count,
            InfoMessageCount = logEventCollector.GetLogEventCollection(LogLevel.Info).Count,
            WarningMessageCount = logEventCollector.GetLogEventCollection(LogLevel.Warning).Count,
            ErrorMessageCount = logEventCollector.GetLogEventCollection(LogLevel.Error).Count,
            CriticalMessageCount = logEventCollector.GetLogEventCollection(LogLevel.Critical).Count,
            AlertMessageCount = logEventCollector.GetLogEventCollection(LogLevel.Alert).Count
        };
        var packedData = messagePacker.Pack(logStats);
        var responseEnvelope = Envelope.WithMessage<LogStatisticsResponse>(packedData);

        return new EnvelopeHandlingResult().Containing(responseEnvelope);
    }
}
