/*
 * Synchronizes customer records between the Talvalix repository and the portal API in both
 * directions. TransmitAllCustomers loads changed or flagged Talvalix customers and creates or
 * updates them in the portal. RequestAllCustomers imports portal customers without an ERP ID into
 * Talvalix and writes the new ID back. UnlinkOrphanedCustomers deletes portal records and unlinks
 * their references locally. Each public method queues one Task.Run per record into the shared
 * tasks list, calls the batch executer after every queued item and once more after the loop, and
 * only then throws on cancellation. The create, update, import and delete helpers catch and log
 * their own failures and undo a record just created on the other side.
 */
using Gartenia.VelroNex.Core.Talvalix.Api;
using Gartenia.VelroNex.Core.ESales.Api;
using Gartenia.ESales.ApiConnector.Endpoints;
using Gartenia.ESales.ApiConnector.Models.Customer;
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Gartenia.Util.Events;
using Gartenia.Util.Logging;
using Gartenia.Util.ProgressReporting;
using Gartenia.Util.Servicing;
using Gartenia.Util.Tasks;
using Newtonsoft.Json.Serialization;

namespace Gartenia.VelroNex.Core.Service;

public class CustomerService : Api.ICustomerService
{
    private ICustomerRepository talvalixRepository;
    private ICustomerApiConnector portalConnector;
    /// <summary>
    /// Optional: when no dispatcher is registered, every Signal call below is skipped through the
    /// null-conditional, so the service still runs without logging.
    /// </summary>
    private readonly IEventDispatcher<LogEvent>? logEventDispatcher;
    private readonly TaskBatchExecuter taskHelper;
    /// <summary>
    /// Set once at the start of TransmitAllCustomers and passed to every timestamped Store call, so
    /// all records written in one run share the same value.
    /// </summary>
    private DateTime transmissionExecutionDateTime;
    /// <summary>
    /// Shared by all three public methods, which append their per-record tasks here and pass this
    /// same list to the batch executer.
    /// </summary>
    private readonly List<Task> tasks;

    public CustomerService(ICustomerRepository repository, ICustomerApiConnector connector)
    {
        talvalixRepository = repository;
        portalConnector = connector;
        logEventDispatcher = ServiceResolver.ResolveOptional<IEventDispatcher<LogEvent>>();
        taskHelper = ServiceResolver.ResolveRequired<TaskBatchExecuter>();
        tasks = new List<Task>();
    }

    public void TransmitAllCustomers(CancellationToken? cancellationToken = null,
                                     IProgressReporter? progressReporter = null)
    {
        // Captured before the customers are loaded, so it precedes every store made during this
        // run.
        transmissionExecutionDateTime = DateTime.Now;

        var customers = LoadAllCustomersToTransmit();
        // Cancellation is checked once after the load; inside the loop it only stops further
        // enqueuing, and the throw comes after the final wait.
        cancellationToken?.ThrowIfCancellationRequested();

        // The total is the loaded count; each task calls Step after its helper returns, and both
        // helpers catch their own exceptions, so failed records still count.
        progressReporter?.SetTotalSteps((uint) customers.Count);
        progressReporter?.Reset();

        var saveEvent = Log.From(GetType())
                           .As(LogLevel.Information)
                           .Concerning("Kundendatenabgleich")
                           .Stating($"Es wurden {customers.Count} Talvalix Kunden geladen, die an das Portal zu übertragen sind.")
                           .Raise();
        logEventDispatcher?.Signal(saveEvent);
        foreach (var customer in customers)
        {
            if (cancellationToken?.IsCancellationRequested == true)
                break;

            // A customer without a portal Id has not been created there, so it is created; one
            // with an Id is sent as an update.
            if (customer.Id == null)
                tasks.Add(Task.Run(async () =>
                {
                    await TransmitNewCustomer(customer);
                    progressReporter?.Step();
                }));
            else
                tasks.Add(Task.Run(async () =>
                {
                    await TransmitCustomerUpdate(customer);
                    progressReporter?.Step();
                }));

            // WaitForTaskListToComplete is passed 10 here after every enqueue, and is called once
            // more without that argument after the loop, before cancellation is rethrown.
            taskHelper.WaitForTaskListToComplete(tasks, 10);
        }

        taskHelper.WaitForTaskListToComplete(tasks);
        cancellationToken?.ThrowIfCancellationRequested();
    }

    public async Task RequestAllCustomers(CancellationToken? cancellationToken = null,
                                          IProgressReporter? progressReporter = null)
    {
        // The portal is queried for customers whose erp_id is null; the loop still checks ErpId on
        // each record and skips any that have one.
        var esalesCustomers = await portalConnector.GetAll("erp_id==null");
        cancellationToken?.ThrowIfCancellationRequested();

        progressReporter?.SetTotalSteps((uint) esalesCustomers.Count);
        progressReporter?.Reset();
        var saveEvent = Log.From(GetType())
                           .As(LogLevel.Information)
                           .Concerning("Kundendatenabgleich")
                           .Stating($"Es wurden {esalesCustomers.Count} Kunden vom Portal abgerufen, die in Talvalix zu importieren sind.")
                           .Raise();
        logEventDispatcher?.Signal(saveEvent);
        foreach (var customer in esalesCustomers)
        {
            if (cancellationToken?.IsCancellationRequested == true)
                break;

            if (customer.ErpId == null)
            {
                tasks.Add(Task.Run(async () =>
                {
                    // The import runs through the retry helper with RecoverableEndpointException
                    // as type argument, 5 and the default delay; progress steps only after it
                    // returns.
                    await TaskBatchExecuter.RetryOnExceptionAsync<RecoverableEndpointException>(5,
                        () => StoreRequestedCustomer(customer),
                        TaskBatchExecuter.DefaultDelayPerAttempt);
                    progressReporter?.Step();
                }));
            }
            else
            {
                // Skipped records are logged and still count as a progress step, so the reporter
                // reaches the total set from the fetched count.
                var skipEvent = Log.From(GetType())
                                   .As(LogLevel.Information)
                                   .Concerning("Kundendatenabgleich")
                                   .Stating("Kunde übersprungen, da er bereits eine Talvalix ID besitzt")
                                   .With("Portal ID", customer.Id)
                                   .With("Talvalix ID", customer.ErpId)
                                   .Raise();
                logEventDispatcher?.Signal(skipEvent);
                progressReporter?.Step();
            }

            taskHelper.WaitForTaskListToComplete(tasks, 10);
        }

        taskHelper.WaitForTaskListToComplete(tasks);
        cancellationToken?.ThrowIfCancellationRequested();
    }

    public async Task UnlinkOrphanedCustomers(CancellationToken? cancellationToken = null,
                                              IProgressReporter? progressReporter = null)
    {
        // Each returned customer is deleted in the portal and then has its external reference
        // unlinked in the repository.
        var orphanedCustomers = talvalixRepository.GetAbandonedESalesReferences();
        cancellationToken?.ThrowIfCancellationRequested();

        progressReporter?.SetTotalSteps((uint) orphanedCustomers.Count);
        progressReporter?.Reset();

        foreach (var orphanedCustomer in orphanedCustomers)
        {
            tasks.Add(Task.Run(async () =>
            {
                await RemoveTransmittedCustomer(orphanedCustomer);
                // Runs even when the portal deletion failed, because RemoveTransmittedCustomer
                // logs and swallows its errors; an exception from the unlink itself is not caught
                // in this task.
                talvalixRepository.UnlinkExternalReference(orphanedCustomer);
                progressReporter?.Step();
            }));

            taskHelper.WaitForTaskListToComplete(tasks, 10);
            // Unlike the other two loops, cancellation is checked after the wait, so the current
            // customer's task is already queued when the loop stops.
            if (cancellationToken?.IsCancellationRequested == true)
                break;
        }

        taskHelper.WaitForTaskListToComplete(tasks);
        cancellationToken?.ThrowIfCancellationRequested();
    }

    private List<Customer> LoadAllCustomersToTransmit()
    {
        // SQL AND binds tighter than OR, so this reads as (flagged J and never sent) or (flagged J
        // and last sent before the last update).
        var notTransmittedCustomersCriteria =
            "Kunde.PortalJN = 'J' AND Kunde.LastAnPortal IS NULL OR Kunde.PortalJN = 'J' AND Kunde.LastAnPortal < Kunde.UpdDatum";

        // Customers flagged N that still have an external id and no send time; both criteria go to
        // the repository in one call.
        var transmittedCustomersCriteria = "Kunde.PortalJN = 'N' AND ExtId.ExtId IS NOT NULL AND Kunde.LastAnPortal IS NULL";

        return talvalixRepository.GetAllMatchingWithCombinedResults(notTransmittedCustomersCriteria,
                                                                  transmittedCustomersCriteria);
    }

    private async Task TransmitCustomerUpdate(Customer customer, Func<Customer, Task>? onFailure = null)
    {
        try
        {
            // Retried via the helper with RecoverableEndpointException, 5 and the default delay;
            // the serializer is given a Newtonsoft contract resolver constructed with "ErpId".
            var updatedESalesCustomer = await TaskBatchExecuter.RetryOnExceptionAsync<Customer, RecoverableEndpointException>(5, 
                async () => await portalConnector.Update(customer, new JsonSerializationBehavior { ContractResolver = new NullValueInclusionContractResolver("ErpId")}),
                                                                                          TaskBatchExecuter.DefaultDelayPerAttempt);
            // The portal's returned customer is stored, not the input. On the import path, the
            // timestamp is the value left by the last TransmitAllCustomers run on this instance,
            // or DateTime's default if none ran.
            talvalixRepository.Store(updatedESalesCustomer, transmissionExecutionDateTime);

            var customerUpdatedEvent = Log.From(GetType())
                                          .As(LogLevel.Information)
                                          .Concerning("Kundendatenabgleich")
                                          .Stating($"Der Kunde mit der Kundennummer '{customer.ErpId}' wurde im Portal aktualisiert.")
                                          .With("Talvalix ID", customer.ErpId)
                                          .With("Portal ID", customer.Id)
                                          .Raise();
            logEventDispatcher?.Signal(customerUpdatedEvent);
        }
        catch (Exception e)
        {
            // The failure callback is awaited before the error is logged; with no callback,
            // Task.CompletedTask makes the await a no-op. Nothing is rethrown, so callers continue
            // either way.
            await (onFailure?.Invoke(customer) ?? Task.CompletedTask);
            var updateFailureEvent = Log.From(GetType())
                                        .As(LogLevel.Error)
                                        .Concerning("Kundendatenabgleich")
                                        .Stating($"Der Kunde mit der Kundennummer '{customer.ErpId}' konnte nicht im Portal aktualisiert werden. {e.Message}")
                                        .With("Talvalix ID", customer.ErpId)
                                        .Raise();
            logEventDispatcher?.Signal(updateFailureEvent);
        }
    }

    private async Task TransmitNewCustomer(Customer customer)
    {
        // Declared outside the try so the catch can tell whether Create returned a record that
        // must be deleted again.
        Customer? createdCustomer = null;
        try
        {
            createdCustomer = await TaskBatchExecuter.RetryOnExceptionAsync<Customer, RecoverableEndpointException>(5, 
                async () => await portalConnector.Create(customer), 
                                                                                TaskBatchExecuter.DefaultDelayPerAttempt);

            // A created record without an Id counts as a failure; the catch then calls
            // RemoveTransmittedCustomer, which sends no delete because there is no Id.
            if (createdCustomer?.Id == null)
                throw new ServiceException("Keine ID vom Portal zurückgemeldet");

            talvalixRepository.Store(createdCustomer, transmissionExecutionDateTime);

            var customerTransmitEvent = Log.From(GetType())
                                           .As(LogLevel.Information)
                                           .Concerning("Kundendatenabgleich")
                                           .Stating($"Der Kunde mit der Kundennummer '{customer.ErpId}' wurde erfolgreich an das Portal übertragen.")
                                           .With("Talvalix ID", customer.ErpId)
                                           .With("New Portal ID", createdCustomer.Id)
                                           .Raise();
            logEventDispatcher?.Signal(customerTransmitEvent);
        }
        catch (Exception e)
        {
            // Example: Create returns a customer with an Id but Store throws; the catch deletes
            // that portal customer before the reportable error is logged.
            if (createdCustomer != null)
                await RemoveTransmittedCustomer(createdCustomer);

            var errorEvent = Log.From(GetType())
                                .As(LogLevel.Error)
                                .Concerning("Kundendatenabgleich")
                                .Stating($"Der Kunde mit der Kundennummer '{customer.ErpId}' konnte nicht an das Portal übertragen werden. {e.Message}")
                                .With("Talvalix ID", customer.ErpId)
                                .AsReportableWith("Sofern Fehler während der API-Kommunikation aufgetreten sind, beheben Sie diese wenn möglich.")
                                .Raise();
            logEventDispatcher?.Signal(errorEvent);
        }
    }

    private async Task StoreRequestedCustomer(Customer customer)
    {
        try
        {
            // Store is relied on to set ErpId on the passed customer; if it stays null, the import
            // counts as failed and only the error below is logged.
            talvalixRepository.Store(customer);
            if (customer.ErpId == null)
                throw new ServiceException("Keine ID von Talvalix zurückgemeldet");

            var storedEvent = Log.From(GetType())
                                 .As(LogLevel.Information)
                                 .Concerning("Kundendatenabgleich")
                                 .Stating($"Der Kunde mit der Portal ID '{customer.Id}' wurde in Talvalix erfolgreich importiert.")
                                 .With("Talvalix ID", customer.ErpId)
                                 .With("Portal ID", customer.Id)
                                 .Raise();
            logEventDispatcher?.Signal(storedEvent);

            // If the ERP ID cannot be written back to the portal, the callback deletes the
            // just-imported ERP record and retries the update once more without a callback.
            // TransmitCustomerUpdate awaits the callback.
            await TransmitCustomerUpdate(customer, async o =>
            {
                // RemoveStoredCustomer catches its own errors, so the fatal log and the final
                // update still run if the local deletion fails.
                RemoveStoredCustomer(o);

                var secondFailureEvent = Log.From(GetType())
                                            .As(LogLevel.Fatal)
                                            .Concerning("Kundendatenabgleich")
                                            .Stating($"Der Kunde mit der Portal ID '{o.Id}' konnte nicht in Talvalix angelegt werden. Beim anschließenden Versuch die ERP-ID im Portal zurückzusetzen ist ein Fehler aufgetreten.")
                                            .With("Talvalix ID", o.ErpId)
                                            .With("Portal ID", o.Id)
                                            .Raise();
                logEventDispatcher?.Signal(secondFailureEvent);

                await TransmitCustomerUpdate(o);
            });
        }
        catch (Exception e)
        {
            // Reached when Store throws or leaves ErpId null; failures inside
            // TransmitCustomerUpdate are handled there and do not arrive here.
            var errorEvent = Log.From(GetType())
                                .As(LogLevel.Error)
                                .Concerning("Kundendatenabgleich")
                                .Stating($"Der Kunde mit der Portal ID '{customer.Id}' konnte nicht in Talvalix angelegt werden. {e.Message}")
                                .With("Portal ID", customer.Id)
                                .Raise();
            logEventDispatcher?.Signal(errorEvent);
        }
    }

    private void RemoveStoredCustomer(Customer customer)
    {
        try
        {
            // Nothing is deleted when Store never assigned an ErpId.
            if (customer.ErpId != null)
                talvalixRepository.Remove(customer);
        }
        catch (Exception e)
        {
            // Logged as reportable and not rethrown, so the failure callback in
            // StoreRequestedCustomer continues.
            var removeFailureEvent = Log.From(GetType())
                                        .As(LogLevel.Error)
                                        .Concerning("Kundendatenabgleich")
                                        .Stating($"Der neu aus dem Portal importierte Kunde mit der Talvalix ID '{customer.ErpId}' konnte nach einem Fehler während des Importes nicht aus Talvalix gelöscht werden. {e.Message}")
                                        .With("Talvalix ID", customer.ErpId)
                                        .AsReportableWith("Löschen Sie den Kunden, sofern vorhanden, manuell aus Cownin.")
                                        .Raise();
            logEventDispatcher?.Signal(removeFailureEvent);
        }
    }

    private async Task RemoveTransmittedCustomer(Customer createdESalesCustomer)
    {
        try
        {
            // With a null customer or no Id, no delete request is sent.
            if (createdESalesCustomer?.Id != null) await portalConnector.Delete(createdESalesCustomer);
        }
        catch (Exception e)
        {
            // Deletion errors are logged as reportable and swallowed, so TransmitNewCustomer and
            // UnlinkOrphanedCustomers continue after a failed delete.
            var deletionFailureEvent = Log.From(GetType())
                                          .As(LogLevel.Error)
                                          .Concerning("Kundendatenabgleich")
                                          .Stating($"Der Kunde mit der Portal ID '{createdESalesCustomer!.Id}' konnte nicht im Portal gelöscht werden. {e.Message}")
                                          .With("Portal ID", createdESalesCustomer!.Id)
                                          .AsReportableWith("Löschen Sie den Kunden, sofern vorhanden, manuell aus dem Portal.")
                                          .Raise();
            logEventDispatcher?.Signal(deletionFailureEvent);
        }
    }
}
