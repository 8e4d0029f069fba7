/*
 * Awaitable steps for requesting and unlinking order types, each with optional cancellation and
 * progress reporting.
 */
using Gartenia.Util.ProgressReporting;

namespace Gartenia.VelroNex.Core.Service.Api;

public interface IOrderTypeService
{
    Task RequestAllOrderTypes(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null);
    Task UnlinkOrphanedOrderTypes(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null);
}
