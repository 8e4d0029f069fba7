/*
 * Synchronous transmit and clear steps for weighing receipts, each with optional cancellation and
 * progress reporting defaulting to null.
 */
using Gartenia.Util.ProgressReporting;

namespace Gartenia.VelroNex.Core.Service.Api;

public interface IWeighingReceiptService
{
    void TransmitAllWeighingReceipts(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null);
    void ClearAbandonedWeighingReceipts(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null);
}
