/*
 * Sends recent log events in chunks of up to 100. A RecentLogsRequest loads the events matching
 * its level filter into a buffer, and each call, including continuations, removes the next chunk
 * from the front and sends it.
 */
using Gartenia.VelroNex.Protocol.Messages;
using Gartenia.VelroNex.Protocol.Messages.Logs;
using Gartenia.VelroNex.Protocol.Messages.Signaling;
using Gartenia.VelroNex.Protocol.Transport.Packing;
using Gartenia.VelroNex.WorkerService.Logging.Api;
using Gartenia.VelroNex.WorkerService.MessageHandling.Api;
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;

namespace Gartenia.VelroNex.WorkerService.MessageHandling.Messages.Logs;

public class RecentLogsRequestHandler : IEnvelopeHandler
{
    private const int CHUNK_SIZE = 100;

    private readonly JsonMessagePacker messagePacker = new();

    /// <summary>
    /// Holds the events still to send between calls; a new request replaces it and drops any unsent
    /// remainder.
    /// </summary>
    private List<LogEvent> logEventTransmissionBuffer = new();
    
    public bool CanHandleMessage(Envelope envelope) => 
        envelope.Contains<RecentLogsRequest>() || envelope.Contains<ContinuationIndication<RecentLogsResponse>>();

    public EnvelopeHandlingResult Handle(Envelope envelope)
    {
        if (envelope.Contains<RecentLogsRequest>())
        {
            var request = messagePacker.UnpackAs<RecentLogsRequest>(envelope.Message);
            var logEventCollector = ServiceResolver.ResolveRequired<ILogEventCollector>(); 

            logEventTransmissionBuffer = logEventCollector.GetLogEventCollection(request.LogLevelFilter).ToList();
        }
        
        // With 250 buffered events the responses carry 100, 100 and 50, and only the third has
        // EndOfTransmission set. An empty buffer sends an empty list marked as the end.
        var chunkSizeToSend = Math.Min(CHUNK_SIZE, logEventTransmissionBuffer.Count);
        var logChunkToSend = logEventTransmissionBuffer.Slice(0, chunkSizeToSend);
        logEventTransmissionBuffer.RemoveRange(0, chunkSizeToSend);

        var response = new RecentLogsResponse
        {
            LogEvents = logChunkToSend,
            EndOfTransmission = logEventTransmissionBuffer.Count == 0
        };
        var packedData = messagePacker.Pack(response);
        var responseEnvelope = Envelope.WithMessage<RecentLogsResponse>(packedData);
        
        return new EnvelopeHandlingResult().Containing(responseEnvelope);
    }
}
