/*
 * Product synchronization steps: transmitting and removing abandoned entries run synchronously,
 * while requesting is awaitable. Each step takes optional cancellation and progress reporting,
 * both defaulting to null.
 */
using Gartenia.Util.ProgressReporting;

namespace Gartenia.VelroNex.Core.Service.Api;

public interface IProductService
{
    void TransmitAllProducts(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null);
    Task RequestAllProducts(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null);
    void RemoveAbandonedProducts(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null);
}
