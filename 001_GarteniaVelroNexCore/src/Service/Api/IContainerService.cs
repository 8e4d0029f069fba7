/*
 * Container synchronization steps: transmitting and removing abandoned entries run synchronously,
 * while requesting is awaitable. Each step takes optional cancellation and progress reporting,
 * both defaulting to null.
 */
using Gartenia.Util.ProgressReporting;

namespace Gartenia.VelroNex.Core.Service.Api;

public interface IContainerService
{
    void TransmitAllContainers(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null);
    Task RequestAllContainers(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null);
    void RemoveAbandonedContainers(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null);
}
