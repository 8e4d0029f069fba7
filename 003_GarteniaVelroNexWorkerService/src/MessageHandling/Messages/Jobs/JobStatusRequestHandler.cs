/*
 * Reports the status of three jobs, one job per response. A JobStatusRequest refills the queue,
 * and each ContinuationIndication for JobStatusResponse sends the next queued job until
 * EndOfTransmission is set.
 */
using Gartenia.VelroNex.Protocol.Messages;
using Gartenia.VelroNex.Protocol.Messages.Jobs;
using Gartenia.VelroNex.Protocol.Messages.Signaling;
using Gartenia.VelroNex.Protocol.Transport.Packing;
using Gartenia.VelroNex.WorkerService.Jobs;
using Gartenia.VelroNex.WorkerService.MessageHandling.Api;
using Gartenia.Util.Servicing;

namespace Gartenia.VelroNex.WorkerService.MessageHandling.Messages.Jobs;

public class JobStatusRequestHandler : IEnvelopeHandler
{
    private readonly JsonMessagePacker messagePacker = new();

    /// <summary>
    /// Kept between calls, so one transfer spans several Handle invocations on the same instance.
    /// </summary>
    private readonly Queue<Job> jobs = new();

    public bool CanHandleMessage(Envelope envelope) =>
        envelope.Contains<JobStatusRequest>()
        || envelope.Contains<ContinuationIndication<JobStatusResponse>>();

    public EnvelopeHandlingResult Handle(Envelope envelope)
    {
        // A new request drops what is left of an unfinished transfer.
        if (envelope.Contains<JobStatusRequest>())
        {
            jobs.Clear();
            jobs.Enqueue(ServiceResolver.ResolveRequired<BaseDataJob>());
            jobs.Enqueue(ServiceResolver.ResolveRequired<CustomerDataJob>());
            jobs.Enqueue(ServiceResolver.ResolveRequired<OrderDataJob>());
        }

        // A continuation relies on an earlier request having left at least one job queued; on an
        // empty queue Dequeue throws.
        var job = jobs.Dequeue();
        var lastExecution = job.LastExecutionInformation;
        var dateTime = lastExecution?.DateTime;
        var jobResult = lastExecution?.Result;
        // For example, the request yields BaseDataJob with EndOfTransmission false, the first
        // continuation CustomerDataJob with false, and the second OrderDataJob with true. Without
        // last execution information, date and result are sent as null.
        var responseMessage = new JobStatusResponse
        {
            JobIdentifier = job.JobIdentifier,
            State = job.CurrentState.ToProtocolJobState(),
            LastExecutionDateTime = dateTime,
            LastExecutionResult = jobResult != null 
                ? new Protocol.Messages.Jobs.JobResult(
                    jobResult.Type.ToProtocolJobResultType(), 
                    jobResult.Message) 
                : null,
            EndOfTransmission = jobs.Count == 0
        };
        var packedData = messagePacker.Pack(responseMessage);
        var responseEnvelope = Envelope.WithMessage<JobStatusResponse>(packedData);

        return new EnvelopeHandlingResult().Containing(responseEnvelope);
    }
}
