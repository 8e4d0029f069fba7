/*
 * Customer synchronization steps with optional cancellation and progress reporting; transmitting
 * is synchronous, while requesting and unlinking are awaitable.
 */
using Gartenia.Util.ProgressReporting;

namespace Gartenia.VelroNex.Core.Service.Api;

/// <summary>
/// Callback type that takes no parameters and returns no result.
/// </summary>
public delegate void AfterCustomersTransmittedHandler();

public interface ICustomerService
{
    void TransmitAllCustomers(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null);
    Task RequestAllCustomers(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null);
    Task UnlinkOrphanedCustomers(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null);
}
