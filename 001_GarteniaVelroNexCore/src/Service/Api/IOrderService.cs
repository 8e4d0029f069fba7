/*
 * Order synchronization steps: requesting and transmitting are awaitable, and both removal steps
 * are synchronous. All four take optional cancellation and progress reporting, defaulting to null.
 */
using Gartenia.Util.ProgressReporting;

namespace Gartenia.VelroNex.Core.Service.Api;

public interface IOrderService
{
    Task RequestAllOrders(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null);
    Task TransmitAllOrders(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null);
    void RemoveAbandonedOrderRequests(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null);
    void RemoveAbandonedOrders(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null);
}
