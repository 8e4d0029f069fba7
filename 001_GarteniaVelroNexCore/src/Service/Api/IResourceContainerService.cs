/*
 * Synchronous transmit and clear steps for resource containers, each with optional cancellation
 * and progress reporting defaulting to null.
 */
using Gartenia.Util.ProgressReporting;

namespace Gartenia.VelroNex.Core.Service.Api;

public interface IResourceContainerService
{
    void TransmitAllResourceContainer(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null);

    void ClearAbandonedResourceContainer(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null);
}
