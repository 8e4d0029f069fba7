/*
 * Awaitable steps for requesting and unlinking units, with optional cancellation and progress
 * reporting.
 */
using Gartenia.Util.ProgressReporting;

namespace Gartenia.VelroNex.Core.Service.Api;

public interface IUnitService
{
    Task RequestAllUnits(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null);
    Task UnlinkOrphanedUnits(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null);
}
