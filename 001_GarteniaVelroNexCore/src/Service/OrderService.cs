/*
 * Synchronises orders in both directions between the portal, reached through the order and config
 * connectors, and the Talvalix repositories. RequestAllOrders pulls portal orders without an ERP
 * id one by one and, depending on their latest history status, stores them as new order requests,
 * removes a stale stored request or skips them. TransmitAllOrders runs only when a portal config
 * flag is "1", loads locally changed orders and creates or updates each on the portal in a
 * thread-pool task. The two removal methods delete portal orders whose local counterpart is gone
 * and then drop the stored request or unlink the local reference. These three parallel methods
 * share one task list that is handed to TaskBatchExecuter after each enqueue, and most per-order
 * failures are caught and reported as log events instead of being thrown.
 */
using Gartenia.VelroNex.Core.Talvalix;
using Gartenia.VelroNex.Core.Talvalix.Api;
using Gartenia.VelroNex.Core.Talvalix.Database;
using Gartenia.VelroNex.Core.ESales.Api;
using Gartenia.VelroNex.Core.Service.Api;
using Gartenia.ESales.ApiConnector.Endpoints;
using Gartenia.ESales.ApiConnector.Models.Address;
using Gartenia.ESales.ApiConnector.Models.Notification;
using Gartenia.ESales.ApiConnector.Models.Order;
using Gartenia.Util.Events;
using Gartenia.Util.Logging;
using Gartenia.Util.ProgressReporting;
using Gartenia.Util.Servicing;
using Gartenia.Util.Tasks;

namespace Gartenia.VelroNex.Core.Service;

public class OrderService : IOrderService
{
    /// <summary>
    /// Optional: when no dispatcher is registered, every log event below is still built but then
    /// dropped.
    /// </summary>
    private readonly IEventDispatcher<LogEvent>? logEventDispatcher;
    private readonly TaskBatchExecuter taskHelper;
    /// <summary>
    /// Instance-level list shared by TransmitAllOrders and both removal methods; each passes it to
    /// WaitForTaskListToComplete after every enqueue and once more with 0 before returning.
    /// </summary>
    private readonly List<Task> tasks;
    private IOrderRepository orderRepository;
    private IRepository<Order> orderRequestRepository;
    private IOrderApiConnector orderConnector;
    private IConfigApiConnector configConnector;
    /// <summary>
    /// Set once at the start of each TransmitAllOrders run and passed to every
    /// orderRepository.Store call of that run, so all orders of one run get the same stamp rather
    /// than the moment of their own upload.
    /// </summary>
    private DateTime transmissionExecutionDateTime;

    public OrderService(IOrderRepository orderRepository, IRepository<Order> orderRequestRepository,
        IOrderApiConnector connector, IConfigApiConnector configConnector)
    {
        this.orderRepository = orderRepository;
        this.orderRequestRepository = orderRequestRepository;
        orderConnector = connector;
        this.configConnector = configConnector;

        // Both collaborators come from the service locator instead of the constructor; the
        // dispatcher may be absent, the batch executer may not.
        logEventDispatcher = ServiceResolver.ResolveOptional<IEventDispatcher<LogEvent>>();
        taskHelper = ServiceResolver.ResolveRequired<TaskBatchExecuter>();
        tasks = [];
    }

    public async Task RequestAllOrders(CancellationToken? cancellationToken = null,
        IProgressReporter? progressReporter = null)
    {
        // The portal filter requests only orders without an ERP id and with a business type other
        // than b2c; these are stubs, and the full order is fetched later per stub.
        var eSalesOrderStubs = await orderConnector.GetAll("erp_id==null;business_type!=b2c");
        // Cancellation is checked only here; the sequential loop below does not check it, so once
        // started every stub is processed.
        cancellationToken?.ThrowIfCancellationRequested();
        progressReporter?.SetTotalSteps((uint)eSalesOrderStubs.Count);
        progressReporter?.Reset();
        var logEvent = Log.From(GetType()).As(LogLevel.DEBUG).Concerning("Auftragsdatenabgleich")
            .Stating(
                $"Es wurden {eSalesOrderStubs.Count} Aufträge vom Portal abgerufen, die in Talvalix zu importieren sind.")
            .Raise();
        logEventDispatcher?.Signal(logEvent);
        // Each stub counts as exactly one progress step, whichever branch it takes.
        foreach (var eSalesOrderStub in eSalesOrderStubs)
        {
            // The filter should already exclude stubs with an ERP id; any that still carry one are
            // logged and skipped.
            if (string.IsNullOrEmpty(eSalesOrderStub.ErpId))
            {
                await ProcessESalesOrderStubWithoutErpId(eSalesOrderStub);
                progressReporter?.Step();
                continue;
            }

            var skipLogEvent = Log.From(GetType()).As(LogLevel.DEBUG).Concerning("Auftragsdatenabgleich")
                .Stating("Der Auftrag wurde übersprungen, da er bereits eine Talvalix ID besitzt.")
                .With("Portal ID", eSalesOrderStub.Id).With("Talvalix ID", eSalesOrderStub.ErpId).Raise();
            logEventDispatcher?.Signal(skipLogEvent);
            progressReporter?.Step();
        }
    }

    public async Task TransmitAllOrders(CancellationToken? cancellationToken = null,
        IProgressReporter? progressReporter = null)
    {
        transmissionExecutionDateTime = DateTime.Now;
        // A failed or negative config read ends the run silently, apart from the error logged
        // inside the check.
        if (!await DetermineImportFromErpIsEnabled())
            return;
        // Returns an empty list on any loading error, so the run then logs 0 orders and transmits
        // nothing.
        var allOrders = await LoadAllOrdersToTransmit();
        cancellationToken?.ThrowIfCancellationRequested();
        progressReporter?.SetTotalSteps((uint)allOrders.Count);
        progressReporter?.Reset();
        var logEvent = Log.From(GetType())
            .As(LogLevel.DEBUG)
            .Concerning("Auftragsdatenabgleich")
            .Stating($"Es wurden {allOrders.Count} Talvalix Aufträge geladen, die an das Portal zu übertragen sind.")
            .Raise();
        logEventDispatcher?.Signal(logEvent);
        foreach (var order in allOrders)
        {
            // Cancellation stops enqueuing new work, but tasks already queued are still waited for
            // at the final WaitForTaskListToComplete before the cancellation exception is thrown.
            if (cancellationToken?.IsCancellationRequested == true) break;

            // An order without a portal Id has no portal counterpart yet and is created; one with
            // an Id is updated.
            if (order.Id == null)
                tasks.Add(Task.Run(async () =>
                {
                    await TransmitNewOrder(order);
                    progressReporter?.Step();
                }));
            else
                tasks.Add(Task.Run(async () =>
                {
                    await TransmitOrderUpdate(order);
                    progressReporter?.Step();
                }));

            // Called with 1 after each enqueue, compared with 10 in the removal methods; the call
            // with 0 after the loop waits for the remainder.
            taskHelper.WaitForTaskListToComplete(tasks, 1);
        }

        taskHelper.WaitForTaskListToComplete(tasks, 0);
        cancellationToken?.ThrowIfCancellationRequested();
    }

    public void RemoveAbandonedOrderRequests(CancellationToken? cancellationToken = null,
        IProgressReporter? progressReporter = null)
    {
        // Stored order requests whose portal reference is reported as abandoned; each is deleted
        // on the portal and then removed locally.
        var missingOrderRequests = orderRequestRepository.GetAbandonedESalesReferences();
        cancellationToken?.ThrowIfCancellationRequested();
        progressReporter?.SetTotalSteps((uint)missingOrderRequests.Count);
        progressReporter?.Reset();
        foreach (var deletedOrderRequest in missingOrderRequests)
        {
            tasks.Add(Task.Run(async () =>
            {
                await DeleteESalesOrder(deletedOrderRequest);
                // Reached only after the portal deletion completed without throwing, so a deletion
                // that fails after its retries leaves the local request in place.
                orderRequestRepository.Remove(deletedOrderRequest);
                progressReporter?.Step();
            }));

            // Here cancellation is checked after enqueuing, so the item of the current iteration
            // is still queued, unlike TransmitAllOrders, which checks before.
            taskHelper.WaitForTaskListToComplete(tasks, 10);

            if (cancellationToken?.IsCancellationRequested == true) break;
        }

        taskHelper.WaitForTaskListToComplete(tasks, 0);
        cancellationToken?.ThrowIfCancellationRequested();
    }

    public void RemoveAbandonedOrders(CancellationToken? cancellationToken = null,
        IProgressReporter? progressReporter = null)
    {
        var deletedOrders = orderRepository.GetAbandonedESalesReferences();
        cancellationToken?.ThrowIfCancellationRequested();
        progressReporter?.SetTotalSteps((uint)deletedOrders.Count);
        progressReporter?.Reset();
        foreach (var deletedOrder in deletedOrders)
        {
            tasks.Add(Task.Run(async () =>
            {
                await DeleteESalesOrder(deletedOrder);
                // The local order is kept; only its link to the deleted portal order is removed.
                orderRepository.UnlinkExternalReference(deletedOrder);
                progressReporter?.Step();
            }));


            taskHelper.WaitForTaskListToComplete(tasks, 10);

            if (cancellationToken?.IsCancellationRequested == true) break;
        }

        taskHelper.WaitForTaskListToComplete(tasks, 0);
        cancellationToken?.ThrowIfCancellationRequested();
    }

    private async Task<List<Order>> LoadAllOrdersToTransmit()
    {
        var allOrders = new List<Order>();
        try
        {
            var retroactiveOrderImportTimeInMonths = await DetermineRetroactiveOrderImportTimeInMonths();
            // Example: with the config at 3 months and today being mid-June, the cutoff is
            // mid-March, formatted as yyyy-MM-dd; with 0 months the cutoff is today's date.
            var timeGoneBack = DateTime.Now.AddMonths(-retroactiveOrderImportTimeInMonths);
            const string liveOrdersString = "ConVg.AArtKz != 'R'";
            // First branch: portal customers' orders that were never sent and were ordered after
            // the cutoff, or that changed since their last send, excluding AArtKz 'R'.
            var timeRelatedModifiedOrdersString =
                $"Kunde.PortalJN = 'J' AND {liveOrdersString} AND ((ConVg.LastAnPortal IS NULL AND ConVg.BestDatum > '{timeGoneBack:yyyy-MM-dd}') OR ConVg.LastAnPortal < ConVg.UpdDatum)";
            // Second branch: orders of non-portal customers that already have an external id and
            // changed since their last send; both result sets are merged by
            // GetAllMatchingWithCombinedResults.
            const string confirmedOrdersString =
                "Kunde.PortalJN = 'N' AND OrderIds.ExtId IS NOT NULL AND ConVg.LastAnPortal < ConVg.UpdDatum";
            allOrders = orderRepository.GetAllMatchingWithCombinedResults(timeRelatedModifiedOrdersString, confirmedOrdersString);
        }
        catch (Exception ex)
        {
            var logEvent = Log.From(GetType()).As(LogLevel.ERROR).Concerning("Auftragsdatenabgleich")
                .Stating("Fehler beim Abrufen der Portal Systemkonfiguration (Rückwirkende Auftragsübertragung). " +
                         ex.Message).With("Config Path", "core/erpConnection/retroactiveOrderImport/timeInMonths")
                .Raise();
            logEventDispatcher?.Signal(logEvent);
        }

        return allOrders;
    }

    private async Task DeleteESalesOrder(Order eSalesOrderRequest)
    {
        var logEvent = Log.From(GetType()).As(LogLevel.DEBUG).Concerning("Auftragsdatenabgleich")
            .Stating("Auftrag wird im Portal gelöscht, da dieser in Talvalix nicht mehr existiert.")
            .With("Portal ID", eSalesOrderRequest.Id).Raise();
        logEventDispatcher?.Signal(logEvent);

        // The delete is retried only on RecoverableEndpointException, with 5 as the attempt count;
        // any other exception escapes at once and faults the calling task.
        await TaskBatchExecuter.RetryOnExceptionAsync<RecoverableEndpointException>(5,
            () => orderConnector.Delete(eSalesOrderRequest), TaskBatchExecuter.DefaultDelayPerAttempt);
    }

    private async Task<int> DetermineRetroactiveOrderImportTimeInMonths()
    {
        var retroactiveOrderImportTimeInMonthsConfig =
            await configConnector.Get("core-erpConnection-retroactiveOrderImport", "timeInMonths");
        // Empty or non-positive values give 0, e.g. "-2" gives 0 and "6" gives 6; a non-numeric
        // value makes int.Parse throw, which LoadAllOrdersToTransmit catches.
        return string.IsNullOrEmpty(retroactiveOrderImportTimeInMonthsConfig) ||
               int.Parse(retroactiveOrderImportTimeInMonthsConfig) <= 0
            ? 0
            : int.Parse(retroactiveOrderImportTimeInMonthsConfig);
    }

    private async Task<bool> DetermineImportFromErpIsEnabled()
    {
        var enabled = false;
        try
        {
            // Only the exact string "1" enables the transmission; any other value, null included,
            // leaves it disabled.
            enabled = await configConnector.Get("core-erpConnection-retroactiveOrderImport", "enableImport") == "1";
        }
        catch (Exception ex)
        {
            var logEvent = Log.From(GetType()).As(LogLevel.ERROR).Concerning("Auftragsdatenabgleich")
                .Stating("Fehler beim Abrufen der Portal Systemkonfiguration (Im ERP erfasste Aufträge importieren). " +
                         ex.Message).With("Config Path", "core/erpConnection/retroactiveOrderImport/enableImport")
                .Raise();
            logEventDispatcher?.Signal(logEvent);
        }

        return enabled;
    }

    private async Task ProcessESalesOrderStubWithoutErpId(Order eSalesOrderStub)
    {
        try
        {
            // Looks up a previously stored request under the portal id as a string; null means the
            // order was never stored.
            var existingOrderRequest = orderRequestRepository.GetById(eSalesOrderStub.Id.ToString());
            // Import is checked first, then removal, otherwise the stub is skipped: e.g. no status
            // and no stored request imports, status Deleted with a stored request lacking an ERP
            // id removes, status Error skips.
            if (CanBeImportedAsNewOrderRequest(eSalesOrderStub, existingOrderRequest))
            {
                // The stub from GetAll is replaced by the full order; a stub with a null Id makes
                // .Value throw, which the catch below logs.
                var fullyQualifiedOrder = await orderConnector.Get(eSalesOrderStub.Id.Value);
                AppendDeliveryAddressNotesToOrdersCustomerNote(fullyQualifiedOrder);
                await StoreNewOrderRequest(fullyQualifiedOrder);
                return;
            }

            if (ExistingOrderRequestMustBeRemoved(eSalesOrderStub, existingOrderRequest))
            {
                RemoveStoredOrderRequest(eSalesOrderStub);
                return;
            }

            LogSkippedESalesOrder(eSalesOrderStub, existingOrderRequest);
        }
        catch (Exception ex)
        {
            var logEvent = Log.From(GetType()).As(LogLevel.ERROR).Concerning("Auftragsdatenabgleich")
                .Stating(
                    $"Der Auftrag mit der Portal ID '{eSalesOrderStub.Id}' konnte nicht als externer Auftrag in Talvalix erstellt werden. {ex.Message}")
                .With("Portal ID", eSalesOrderStub.Id)
                .AsReportableWith(
                    "Sollte der Fehler erneut auftreten, legen Sie den Auftrag manuell in Talvalix an und stornieren Sie den Auftrag im Portal")
                .Raise();
            logEventDispatcher?.Signal(logEvent);
        }
    }

    private static void AppendDeliveryAddressNotesToOrdersCustomerNote(Order fullyQualifiedOrder)
    {
        var notes = new List<string>();
        // Combines the trimmed customer note and delivery address description, e.g. "Ring twice "
        // and " Rear entrance" give "Ring twice - Rear entrance"; if both are empty the note
        // becomes an empty string, not null.
        var customerNoteText = fullyQualifiedOrder.CustomerNote?.Trim();
        if (!string.IsNullOrEmpty(customerNoteText))
            notes.Add(customerNoteText);

        var deliveryAddressNote = fullyQualifiedOrder.DeliveryAddress?.Description?.Trim();
        if (!string.IsNullOrEmpty(deliveryAddressNote))
            notes.Add(deliveryAddressNote);


        fullyQualifiedOrder.CustomerNote = string.Join(" - ", notes);
    }

    private void LogSkippedESalesOrder(Order eSalesOrderStub, Order? existingOrderRequest)
    {
        var logEvent = Log.From(GetType()).As(LogLevel.DEBUG).Concerning("Auftragsdatenabgleich")
            .Stating(
                $"Der noch nicht in Talvalix übernommene Auftrag im Status '{eSalesOrderStub.GetLatestHistoryStatus()?.Code}' wurde übersprungen.")
            .With("Portal ID", eSalesOrderStub.Id).With("Cownin ID", existingOrderRequest?.Id.ToString() ?? "-")
            .Raise();
        logEventDispatcher?.Signal(logEvent);
    }

    private static bool ExistingOrderRequestMustBeRemoved(Order eSalesOrderStub, Order? existingOrderRequest)
    {
        // Only requests not yet given an ERP id are removed for a deleted portal order; requests
        // already carried into Talvalix stay.
        return eSalesOrderStub.GetLatestHistoryStatus()?.Code == StatusCode.Deleted &&
               existingOrderRequest != null &&
               string.IsNullOrEmpty(existingOrderRequest.ErpId);
    }

    private static bool CanBeImportedAsNewOrderRequest(Order eSalesOrderStub, Order? existingOrderRequest)
    {
        // A stub with no history status counts as importable; Deleted or Error status, or an
        // existing stored request, blocks the import, so a stub is never stored twice.
        return (eSalesOrderStub.GetLatestHistoryStatus() == null ||
                eSalesOrderStub.GetLatestHistoryStatus()?.Code != StatusCode.Deleted) &&
               (eSalesOrderStub.GetLatestHistoryStatus() == null ||
                eSalesOrderStub.GetLatestHistoryStatus()?.Code != StatusCode.Error) &&
               existingOrderRequest == null;
    }

    private async Task StoreNewOrderRequest(Order order)
    {
        try
        {
            // Stored locally before the portal update; if anything here throws, the catch removes
            // the stored request again and marks the portal order with Error status, which
            // CanBeImportedAsNewOrderRequest then rejects on later runs.
            orderRequestRepository.Store(order);
            await orderConnector.Update(order);
            var logEvent = Log.From(GetType()).As(LogLevel.DEBUG).Concerning("Auftragsdatenabgleich")
                .Stating($"Der externe Aufrag mit der Portal ID '{order.Id}' wurde erfolgreich in Talvalix erstellt.")
                .With("Portal ID", order.Id).Raise();
            logEventDispatcher?.Signal(logEvent);
        }
        catch (Exception ex)
        {
            RemoveStoredOrderRequest(order);
            if (order.Id.HasValue)
            {
                var errorMsg = DetermineErrorMessageBasedOnExceptionType(ex);
                // Not awaited: the status is sent in the background while the error is logged, and
                // failures are caught and logged inside because an async void method's exceptions
                // cannot reach this caller.
                TransmitErrorStatusForESalesOrder(order.Id.Value, errorMsg);
            }

            var logEvent = Log.From(GetType()).As(LogLevel.ERROR).Concerning("Auftragsdatenabgleich")
                .Stating(
                    $"Der externe Aufrag mit der Portal ID '{order.Id}' konnte nicht in Talvalix erstellt werden. {ex.Message}")
                .With("Portal ID", order.Id).AsReportableWith(
                    "Sollte der Fehler erneut auftreten, legen Sie den Auftrag manuell in Talvalix an und stornieren Sie den Auftrag im Portal")
                .Raise();
            logEventDispatcher?.Signal(logEvent);
        }
    }

    /// <summary>
    /// Sets the portal order to Error with the given reason and notifies the sales user group.
    /// </summary>
    private async void TransmitErrorStatusForESalesOrder(int orderId, string errorMsg)
    {
        var error = "Der Auftrag konnte nicht in Talvalix angelegt werden. " + errorMsg;
        try
        {
            await orderConnector.SetOrderStatus(orderId, StatusCode.Error, error,
                [
                    NotificationUserGroup.Sales
                ]
            );
        }
        catch (Exception ex)
        {
            var logEvent = Log.From(GetType()).As(LogLevel.ERROR).Concerning("Auftragsdatenabgleich")
                .Stating(
                    $"Der Fehlerstatus für den Auftrag mit der Portal ID '{orderId}' konnte nicht an das Portal gemeldet werden. {ex.Message}")
                .With("Portal ID", orderId).Raise();
            logEventDispatcher?.Signal(logEvent);
        }
    }

    private static string DetermineErrorMessageBasedOnExceptionType(Exception ex)
    {
        // TalvalixException messages go to the portal unchanged, database errors get a prefix, and
        // any other exception is reduced to a generic text without its message.
        return ex is TalvalixException
            ? ex.Message
            : ex is TalvalixDBException
                ? "Talvalix Datenbankfehler: " + ex.Message
                : "Systemfehler";
    }

    private void RemoveStoredOrderRequest(Order order)
    {
        try
        {
            // An order without an Id was never stored under one, so there is nothing to remove.
            if (order.Id != null)
                orderRequestRepository.Remove(order);
        }
        catch (Exception ex)
        {
            var logEvent = Log.From(GetType()).As(LogLevel.ERROR).Concerning("Auftragsdatenabgleich")
                .Stating($"Der Auftrag mit der Portal ID '{order.Id}' konnte in Talvalix nicht gelöscht werden. {ex.Message}")
                .With("Portal ID", order.Id).AsReportableWith(
                    "Löschen Sie den externen Auftrag, sofern vorhanden, manuell aus der Cownin Eingangstabelle für externe Aufträge.")
                .Raise();
            logEventDispatcher?.Signal(logEvent);
        }
    }

    private async Task TransmitOrderUpdate(Order order)
    {
        try
        {
            // Mutates the order passed in; what is stored afterwards is the portal's response, not
            // this object.
            order.UnsetDesiredDeliveryDateTime();
            var updatedOrder = await TaskBatchExecuter.RetryOnExceptionAsync<Order, RecoverableEndpointException>(5,
                () => orderConnector.Update(order), TaskBatchExecuter.DefaultDelayPerAttempt);
            // Persists the portal's returned order together with the run timestamp, recording this
            // run as the last transmission.
            orderRepository.Store(updatedOrder, transmissionExecutionDateTime);
            var logEvent = Log.From(GetType()).As(LogLevel.DEBUG).Concerning("Auftragsdatenabgleich")
                .Stating("Der Auftrag mit der Lieferscheinnummer '" + updatedOrder.ErpId +
                         "' wurde in Talvalix erfolgreich aktualisiert.").With("Talvalix ID", order.ErpId)
                .With("Portal ID", order.Id).Raise();
            logEventDispatcher?.Signal(logEvent);
        }
        catch (Exception ex)
        {
            var logEvent = Log.From(GetType()).As(LogLevel.ERROR).Concerning("Auftragsdatenabgleich")
                .Stating("Der Auftrag mit der Lieferscheinnummer '" + order.ErpId +
                         "' konnte im Portal nicht aktualisiert werden. " + ex.Message)
                .With("Talvalix ID", order.ErpId)
                .AsReportableWith(
                    "Sofern Fehler während der API-Kommunikation aufgetreten sind, beheben Sie diese wenn möglich und führen Sie die Stammdatenübertragung erneut aus.")
                .Raise();
            logEventDispatcher?.Signal(logEvent);
        }
    }

    private async Task TransmitNewOrder(Order order)
    {
        Order? createdESalesOrder = null;
        try
        {
            // Marks the order as originating from the ERP before it is created on the portal.
            order.Source = "erp";
            createdESalesOrder =
                await TaskBatchExecuter.RetryOnExceptionAsync<Order, RecoverableEndpointException>(5,
                    () => orderConnector.Create(order),
                    TaskBatchExecuter.DefaultDelayPerAttempt);
            // A missing response or a response without an Id counts as failure; throwing here
            // leads to the catch with createdESalesOrder possibly set.
            if (createdESalesOrder?.Id == null)
                throw new ServiceException("Keine ID vom Portal zurückgemeldet");

            orderRepository.Store(createdESalesOrder, transmissionExecutionDateTime);
            var logEvent = Log.From(GetType()).As(LogLevel.DEBUG).Concerning("Auftragsdatenabgleich")
                .Stating("Der Auftrag mit der Lieferscheinnummer '" + createdESalesOrder.ErpId +
                         "' wurde in Talvalix erfolgreich aktualisiert.").With("Talvalix ID", order.ErpId)
                .With("New Portal ID", createdESalesOrder.Id).Raise();
            logEventDispatcher?.Signal(logEvent);
        }
        catch (Exception ex)
        {
            // When creation succeeded but a later step such as the local Store failed, the portal
            // order is deleted again so the portal does not keep an order that is not linked
            // locally.
            if (createdESalesOrder != null) await RemoveTransmittedOrder(createdESalesOrder);

            var logEvent = Log.From(GetType()).As(LogLevel.ERROR).Concerning("Auftragsdatenabgleich")
                .Stating("Der Auftrag mit der Lieferscheinnummer '" + order.ErpId +
                         "' konnte im Portal nicht erstellt werden. " + ex.Message)
                .With("Talvalix ID", order.ErpId)
                .AsReportableWith(
                    "Sofern Fehler während der API-Kommunikation aufgetreten sind, beheben Sie diese wenn möglich und führen Sie die Stammdatenübertragung erneut aus.")
                .Raise();
            logEventDispatcher?.Signal(logEvent);
        }
    }

    private async Task RemoveTransmittedOrder(Order createdESalesOrder)
    {
        try
        {
            // A created order without an Id cannot be addressed on the portal, so nothing is
            // deleted.
            if (createdESalesOrder?.Id != null)
                await orderConnector.Delete(createdESalesOrder);
        }
        catch (Exception ex)
        {
            // The deletion is tried once without retry; if it fails, the portal order remains and
            // only this error is logged for manual cancellation.
            var logEvent = Log.From(GetType()).As(LogLevel.ERROR).Concerning("Auftragsdatenabgleich")
                .Stating("Der Auftrag mit der Lieferscheinnummer '" + createdESalesOrder.ErpId +
                         "' konnte nicht aus dem Portal gelöscht werden. " + ex.Message)
                .With("Portal ID", createdESalesOrder.Id)
                .AsReportableWith("Stornieren Sie den Auftrag, sofern vorhanden, manuell im Portal.")
                .Raise();
            logEventDispatcher?.Signal(logEvent);
        }
    }
}
