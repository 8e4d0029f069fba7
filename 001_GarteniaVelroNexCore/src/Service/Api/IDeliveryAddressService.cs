/*
 * Delivery address synchronization steps: transmitting and removing abandoned entries run
 * synchronously, while requesting is awaitable. Each step takes optional cancellation and progress
 * reporting, both defaulting to null.
 */
using Gartenia.Util.ProgressReporting;

namespace Gartenia.VelroNex.Core.Service.Api;

public interface IDeliveryAddressService
{
    void TransmitAllAddresses(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null);
    Task RequestAllAddresses(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null);
    void RemoveAbandonedAddresses(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null);
}
