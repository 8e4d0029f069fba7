/*
 * Synchronises container master data between the local repository and the portal API in three
 * jobs: it pushes every local container to the portal, pulls portal containers that have an ERP ID
 * to store their AvaL-ID, and deletes portal copies whose local record is abandoned. Pushes and
 * deletions run as Task.Run jobs collected in one shared task list, which TaskBatchExecuter is
 * handed after each addition and once more at the end. Portal calls go through TaskBatchExecuter's
 * retry helper, and each container's outcome is raised as a log event for an optional dispatcher.
 * The push and delete loops stop on cancellation and throw only after the final wait, while the
 * pull loop throws at once.
 */
using Gartenia.VelroNex.Core.Talvalix.Api;
using Gartenia.VelroNex.Core.ESales.Api;
using Gartenia.VelroNex.Core.Service.Api;
using Gartenia.ESales.ApiConnector.Endpoints;
using Gartenia.ESales.ApiConnector.Models.Catalog;
using Gartenia.Util.Events;
using Gartenia.Util.Logging;
using Gartenia.Util.ProgressReporting;
using Gartenia.Util.Servicing;
using Gartenia.Util.Tasks;

namespace Gartenia.VelroNex.Core.Service;

public class ContainerService : IContainerService
{
    IContainerRepository repository;
    IApiConnector<Container> connector;

    /// <summary>
    /// Resolved as optional, so it may be null; each Signal call uses ?., so events are still built
    /// but are dropped when no dispatcher is registered.
    /// </summary>
    readonly IEventDispatcher<LogEvent> logEventDispatcher;
    readonly TaskBatchExecuter taskHelper;

    /// <summary>
    /// One list per instance, shared by TransmitAllContainers and RemoveAbandonedContainers; this
    /// class only adds tasks to it and leaves any removal to the TaskBatchExecuter wait calls.
    /// </summary>
    readonly List<Task> tasks;

    public ContainerService(IContainerRepository repository, IApiConnector<Container> connector)
    {
        this.repository = repository;
        this.connector = connector;

        logEventDispatcher = ServiceResolver.ResolveOptional<IEventDispatcher<LogEvent>>();
        taskHelper = ServiceResolver.ResolveRequired<TaskBatchExecuter>();

        tasks = new();
    }

    /// <summary>
    /// Starts one task per local container. A null Id means the container is created on the portal,
    /// and any other Id means it is updated. Both transmit helpers catch every exception, so a
    /// failing container is logged, still counts as a progress step, and does not stop the loop.
    /// </summary>
    public void TransmitAllContainers(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null)
    {
        var containersToTransmit = repository.GetAll();
        cancellationToken?.ThrowIfCancellationRequested();
        progressReporter?.SetTotalSteps((uint)containersToTransmit.Count);
        progressReporter?.Reset();

        var lookUpDumpEvent = Log.From(GetType())
            .As(LogLevel.Info)
            .Concerning("Stammdatenabgleich")
            .Stating($"Es wurden {containersToTransmit.Count} Behälter geladen, die an das Portal zu übertragen sind.")
            .Raise();
        logEventDispatcher?.Signal(lookUpDumpEvent);

        foreach (var container in containersToTransmit)
        {
            // Breaking instead of throwing lets the final wait below still cover the tasks already
            // started.
            if (cancellationToken?.IsCancellationRequested == true)
                break;

            if (container.Id == null)
            {
                // In C#, each foreach iteration gets a fresh variable, so every lambda transmits
                // its own container even though the task runs later.
                tasks.Add(Task.Run(async () =>
                {
                    await TransmitNewContainer(container);
                    progressReporter?.Step();
                }));
            } else
            {
                tasks.Add(Task.Run(async () =>
                {
                    await TransmitContainerUpdate(container);
                    progressReporter?.Step();
                }));
            }

            // The shared list is passed with 10 after every added task and with 0 after the loop;
            // what these values mean is decided inside TaskBatchExecuter, and this class never
            // awaits the tasks itself.
            taskHelper.WaitForTaskListToComplete(tasks, 10);
        }

        // Await pending tasks
        taskHelper.WaitForTaskListToComplete(tasks, 0);

        // Example: cancelling while the third of 50 containers is being queued lets at most three
        // tasks start, because the check at the top of the fourth iteration breaks the loop. Those
        // tasks go to the final wait, and only then is OperationCanceledException thrown.
        cancellationToken?.ThrowIfCancellationRequested();
    }

    /// <summary>
    /// Runs one container at a time and does not use the shared task list. Cancellation throws
    /// straight out of the loop rather than breaking it.
    /// </summary>
    public async Task RequestAllContainers(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null)
    {
        // The filter asks the portal only for containers that carry an ERP ID, since only those
        // can be matched to a Talvalix record.
        var importableContainers = await connector.GetAll("erp_id!=null");
        cancellationToken?.ThrowIfCancellationRequested();
        progressReporter?.SetTotalSteps((uint)importableContainers.Count);

        var lookUpDumpEvent = Log.From(GetType())
            .As(LogLevel.Info)
            .Concerning("Stammdatenabgleich")
            .Stating($"Es wurden {importableContainers.Count} Behälter vom Portal abgerufen, die in Talvalix zu importieren sind.")
            .Raise();
        logEventDispatcher?.Signal(lookUpDumpEvent);

        foreach (var container in importableContainers)
        {
            cancellationToken?.ThrowIfCancellationRequested();

            // Both values are checked again here. A container missing either one is not stored,
            // but it still counts as a progress step.
            if (!string.IsNullOrEmpty(container.ErpId)
                && !string.IsNullOrEmpty(container.AvalId))
            {
                StoreAvalIdOfExistingContainer(container);
            }

            progressReporter?.Step();
        }
    }

    /// <summary>
    /// Unlinking comes after the portal delete, so a local reference is only dropped once the
    /// delete call has returned without an exception.
    /// </summary>
    public void RemoveAbandonedContainers(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null)
    {
        var deletedContainers = repository.GetAbandonedESalesReferences();
        cancellationToken?.ThrowIfCancellationRequested();

        progressReporter?.SetTotalSteps((uint)deletedContainers.Count);
        progressReporter?.Reset();

        foreach (var deletedContainer in deletedContainers)
        {
            // DeleteESalesContainer has no catch, so when it throws, the unlink and the progress
            // step are skipped and the exception stays in this task.
            tasks.Add(Task.Run(async () =>
            {
                await DeleteESalesContainer(deletedContainer);
                repository.UnlinkExternalReference(deletedContainer);
                progressReporter?.Step();
            }));

            taskHelper.WaitForTaskListToComplete(tasks, 10);

            // Cancellation is checked only after the current deletion has been queued and handed
            // to the wait call, so one more container is still processed if cancellation arrives
            // during the previous one.
            if (cancellationToken?.IsCancellationRequested == true)
                break;
        }

        // Await pending tasks
        taskHelper.WaitForTaskListToComplete(tasks, 0);

        cancellationToken?.ThrowIfCancellationRequested();
    }

    async Task DeleteESalesContainer(Container localContainer)
    {
        // Retries are requested with a count of 5 for RecoverableEndpointException, using the
        // default delay. Any exception that escapes this call skips the success event and
        // propagates to the task in RemoveAbandonedContainers.
        await TaskBatchExecuter.RetryOnExceptionAsync<RecoverableEndpointException>(5, () => connector.Delete(localContainer), TaskBatchExecuter.DefaultDelayPerAttempt);

        // Log event
        var deletionEvent = Log.From(GetType())
            .As(LogLevel.Info)
            .Concerning("Stammdatenabgleich")
            .Stating($"Der Behälter wurde im Portal gelöscht, da er in Talvalix nicht mehr existiert.")
            .With("Portal ID", localContainer.Id)
            .Raise();
        logEventDispatcher?.Signal(deletionEvent);
    }

    /// <summary>
    /// Creates the container on the portal and stores the returned copy locally, which links the
    /// two records. Exceptions are caught, logged as reportable errors and not rethrown, so the
    /// calling task goes on to its progress step.
    /// </summary>
    async Task TransmitNewContainer(Container container)
    {
        // Declared outside the try so the catch can tell whether the portal already holds a copy
        // that must be removed.
        Container? createdESalesContainer = null;

        try
        {
            // Submit container to portal and retrieve the created object with the maybe generated meta ID
            createdESalesContainer = await TaskBatchExecuter.RetryOnExceptionAsync<Container, RecoverableEndpointException>(5, () => connector.Create(container), TaskBatchExecuter.DefaultDelayPerAttempt);

            // A created container without an ID cannot be linked back to Talvalix, so it is treated
            // as a failure; throwing here routes it through the same rollback and error log as an
            // API error.
            if (createdESalesContainer?.Id == null)
                throw new ServiceException("Keine ID vom Portal zurückgemeldet");

            repository.Store(createdESalesContainer);

            var successEvent = Log.From(GetType())
                .As(LogLevel.Info)
                .Concerning("Stammdatenabgleich")
                .Stating($"Der Behälter wurde erfolgreich an das Portal übertragen.")
                .With("Talvalix ID", container.ErpId)
                .With("New Portal ID", createdESalesContainer.Id)
                .Raise();
            logEventDispatcher?.Signal(successEvent);
        }
        catch (Exception ex)
        {
            // If creation succeeded but storing the returned ID locally failed, the portal copy is
            // deleted again so the next run does not create a duplicate that Talvalix cannot link
            // to.
            if (createdESalesContainer != null)
                await RemoveTransmittedContainer(createdESalesContainer);

            // Log event
            var failureEvent = Log.From(GetType())
                .As(LogLevel.Error)
                .Concerning("Stammdatenabgleich")
                .Stating($"Der Behälter mit der Nummer '{container.ErpId}' konnte nicht an das Portal übertragen werden. " + ex.Message)
                .With("Talvalix ID", container.ErpId)
                .AsReportableWith("Sofern Fehler während der API-Kommunikation aufgetreten sind, beheben Sie diese wenn möglich und führen Sie die Stammdatenübertragung erneut aus.")
                .Raise();
            // Example: if Create returns a container whose Id is null, the ServiceException
            // reaches the catch with createdESalesContainer set. RemoveTransmittedContainer then
            // skips the delete because there is no Id, and this error ends with the message 'Keine
            // ID vom Portal zurückgemeldet'.
            logEventDispatcher?.Signal(failureEvent);
        }
    }

    /// <summary>
    /// Makes a single delete attempt without retries. A failure is logged with a request to delete
    /// the container by hand and is not rethrown, so TransmitNewContainer still logs its own
    /// transmission error afterwards.
    /// </summary>
    async Task RemoveTransmittedContainer(Container createdESalesContainer)
    {
        try
        {
            // A copy without an Id cannot be addressed on the portal, so nothing is deleted and
            // nothing is logged for it.
            if (createdESalesContainer?.Id != null)
            {
                // Delete container from portal
                await connector.Delete(createdESalesContainer);
            }
        }
        catch (Exception ex)
        {
            // Log event
            var failureEvent = Log.From(GetType())
                .As(LogLevel.Error)
                .Concerning("Stammdatenabgleich")
                .Stating($"Der Behälter mit der Nummer '{createdESalesContainer.ErpId}' konnte nicht aus dem Portal gelöscht werden. " + ex.Message)
                .With("Portal ID", createdESalesContainer.Id)
                .AsReportableWith("Löschen Sie den Behälter, sofern vorhanden, manuell aus dem Portal.")
                .Raise();
            logEventDispatcher?.Signal(failureEvent);
        }
    }

    /// <summary>
    /// Sends the container as an update, with the same retry settings as the create, and stores the
    /// copy the portal returns. It catches and logs every exception like TransmitNewContainer does,
    /// but it has no rollback step.
    /// </summary>
    async Task TransmitContainerUpdate(Container container)
    {
        try
        {
            // Submit container to portal and retrieve the created object with the maybe generated meta ID
            var updatedESalesContainer = await TaskBatchExecuter.RetryOnExceptionAsync<Container, RecoverableEndpointException>(5, () => connector.Update(container), TaskBatchExecuter.DefaultDelayPerAttempt);

            // Update local container with the assigned portal ID
            repository.Store(updatedESalesContainer);

            var successEvent = Log.From(GetType())
                .As(LogLevel.Info)
                .Concerning("Stammdatenabgleich")
                .Stating($"Der Behälter wurde im Portal aktualisiert.")
                .With("Talvalix ID", container.ErpId)
                .With("Portal ID", container.Id)
                .Raise();
            logEventDispatcher?.Signal(successEvent);
        }
        catch (Exception ex)
        {
            // Log event
            var failureEvent = Log.From(GetType())
                .As(LogLevel.Error)
                .Concerning("Stammdatenabgleich")
                .Stating($"Der Behälter mit der Nummer '{container.ErpId}' konnte im Portal nicht aktualisiert werden. " + ex.Message)
                .With("Talvalix ID", container.ErpId)
                .AsReportableWith("Sofern Fehler während der API-Kommunikation aufgetreten sind, beheben Sie diese wenn möglich und führen Sie die Stammdatenübertragung erneut aus.")
                .Raise();
            logEventDispatcher?.Signal(failureEvent);
        }
    }

    /// <summary>
    /// Writes a portal container, as received, into the repository so that its AvaL-ID is kept in
    /// Talvalix. A failure is logged with both the AvaL-ID and the ERP ID so the value can be
    /// entered by hand, and it is not rethrown, so RequestAllContainers moves on to the next
    /// container.
    /// </summary>
    void StoreAvalIdOfExistingContainer(Container container)
    {
        try
        {
            repository.Store(container);

            // Log event
            var successEvent = Log.From(GetType())
                .As(LogLevel.Info)
                .Concerning("Stammdatenabgleich")
                .Stating($"Die AvaL-ID des Behälters wurde in Talvalix aktualisiert.")
                .With("Talvalix ID", container.ErpId)
                .With("Portal ID", container.Id)
                .Raise();
            logEventDispatcher?.Signal(successEvent);
        }
        catch (Exception ex)
        {
            // Log event
            var failureEvent = Log.From(GetType())
                .As(LogLevel.Error)
                .Concerning("Stammdatenabgleich")
                .Stating($"Die AvaL-ID '{container.AvalId}' des Behälters mit der Nummer '{container.ErpId}' konnte in Talvalix nicht gespeichert werden. " + ex.Message)
                .With("Talvalix ID", container.ErpId)
                .With("Portal ID", container.Id)
                .AsReportableWith($"Hinterlegen Sie manuell die AvaL-ID '{container.AvalId}' am Behälter mit der Nummer '{container.ErpId}'.")
                .Raise();
            logEventDispatcher?.Signal(failureEvent);
        }
    }
}
