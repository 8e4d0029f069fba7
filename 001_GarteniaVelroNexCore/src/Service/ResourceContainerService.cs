/*
 * Pushes ERP location containers to the sales portal and removes portal containers whose ERP side
 * is gone, logging each outcome through an optional dispatcher. TransmitAllResourceContainer walks
 * the delivery addresses picked by a filter, loads each address's containers that have a container
 * reference but no resource reference, and hands them to
 * TransmitNewTalvalixAddressContainerResources, which starts one task per container.
 * ClearAbandonedResourceContainer starts one task per abandoned container that deletes it in the
 * portal and, only on success, unlinks it in the ERP. Both public methods put their tasks into the
 * one shared tasks list and pass it to the batch executer after each task is added and once more
 * before the final cancellation check.
 */
using Gartenia.VelroNex.Core.Talvalix.Api;
using Gartenia.VelroNex.Core.ESales.Api;
using Gartenia.VelroNex.Core.Service.Api;
using Gartenia.ESales.ApiConnector.Endpoints;
using Gartenia.ESales.ApiConnector.Models.Address;
using Gartenia.ESales.ApiConnector.Models.Resource;
using Gartenia.Util.Events;
using Gartenia.Util.ProgressReporting;
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;
using Gartenia.Util.Tasks;

namespace Gartenia.VelroNex.Core.Service
{
    public class ResourceContainerService : IResourceContainerService
    {
        private IDeliveryAddressRepository addressRepository;
        private IAddressContainerRepository containerResourceRepository;
        private IResourceApiConnector<Container> resourceContainerConnector;
        /// <summary>
        /// Resolved as optional, so it may be null; every Signal call uses ?., and log events are
        /// then still built but not dispatched.
        /// </summary>
        private readonly IEventDispatcher<LogEvent> logEventDispatcher = ServiceResolver.ResolveOptional<IEventDispatcher<LogEvent>>();
        private readonly TaskBatchExecuter taskHelper = ServiceResolver.ResolveRequired<TaskBatchExecuter>();
        /// <summary>
        /// Shared by both public methods and by TransmitNewTalvalixAddressContainerResources, so
        /// tasks started for one address stay in the list that the later waits of
        /// TransmitAllResourceContainer receive.
        /// </summary>
        private readonly List<Task> tasks = new List<Task>();

        public ResourceContainerService(
            IDeliveryAddressRepository addressRepository, 
            IAddressContainerRepository containerResourceRepository,
            IResourceApiConnector<Container> connector)
        {
            this.addressRepository = addressRepository;
            this.containerResourceRepository = containerResourceRepository;
            this.resourceContainerConnector = connector;
        }

        public void TransmitAllResourceContainer(CancellationToken? cancellationToken = null, IProgressReporter progressReporter = null)
        {
            // Only addresses matching this filter expression are visited, and their count becomes
            // the progress total below.
            List<DeliveryAddress> deliveryAddresses = addressRepository.GetAllMatching("Kunde.PortalJN = 'J' AND LOrt.LastAnPortal IS NOT NULL");
            cancellationToken?.ThrowIfCancellationRequested();

            progressReporter?.SetTotalSteps((uint)deliveryAddresses.Count);
            progressReporter?.Reset();

            foreach (DeliveryAddress deliveryAddress in deliveryAddresses)
            {
                // Cancellation here stops the walk without throwing; the exception comes only at
                // the end, after the final wait call has received every task started so far.
                if (cancellationToken?.IsCancellationRequested == true)
                {
                    break;
                }

                // Addresses without an Id are skipped but still count as a progress step; the
                // container query below keys on ErpId, not on Id.
                if (deliveryAddress.Id != null)
                {
                    // Selects containers at this location that carry a container reference but no
                    // resource reference yet.
                    List<Container> talvalixAddressContainers = containerResourceRepository.GetAllMatching(
                        $"ConOrt.LOrtId = {deliveryAddress.ErpId} AND ResourceIds.ExtId IS NULL AND ContainerIds.ExtId IS NOT NULL");

                    if (talvalixAddressContainers.Count > 0)
                    {
                        var talvalixResourceContainerLogEvent = Log.From(GetType())
                            .As(LogLevel.Information)
                            .Concerning("Adressdatenabgleich")
                            .Stating($"Es wurden {talvalixAddressContainers.Count} neue Behälter am Lieferort zur Adresse mit der Bezeichnung '{deliveryAddress.Name}' zugewiesen")
                            .With("Talvalix address ID", deliveryAddress.ErpId)
                            .Raise();

                        logEventDispatcher?.Signal(talvalixResourceContainerLogEvent);

                        // Starts one task per container and returns; the progress step below
                        // counts the address, not its containers.
                        TransmitNewTalvalixAddressContainerResources(talvalixAddressContainers, cancellationToken);
                    }
                }

                progressReporter?.Step();
            }

            // Called with 0 after the loop and before cancellation is turned into an exception.
            taskHelper.WaitForTaskListToComplete(tasks, 0);
            cancellationToken?.ThrowIfCancellationRequested();
        }

        public void ClearAbandonedResourceContainer(CancellationToken? cancellationToken = null, IProgressReporter progressReporter = null)
        {
            // Each container returned here is handled by its own task that deletes it in the
            // portal first and unlinks it in the ERP only if that delete succeeded.
            List<Container> talvalixAddressContainerListWithoutDeliveryAddressResources = containerResourceRepository.GetAbandonedESalesReferences();
            cancellationToken?.ThrowIfCancellationRequested();

            progressReporter?.SetTotalSteps((uint)talvalixAddressContainerListWithoutDeliveryAddressResources.Count);
            progressReporter?.Reset();

            foreach (Container deletedResourceContainer in talvalixAddressContainerListWithoutDeliveryAddressResources)
            {
                // Deleting in the portal comes before unlinking in the ERP; DeleteESalesResource
                // logs failures itself and does not rethrow, and the link is kept when the portal
                // delete failed, so a later run tries again.
                tasks.Add(Task.Run(async () => {
                    if (await DeleteESalesResource(deletedResourceContainer))
                        containerResourceRepository.UnlinkExternalReference(deletedResourceContainer);

                    // Runs whether or not the delete succeeded, so the progress total is reached
                    // even when containers fail.
                    progressReporter?.Step();
                    return;
                }));

                taskHelper.WaitForTaskListToComplete(tasks, 10);

                // Checked after the task is added, so the container in hand has already been
                // started when the loop stops; the throw comes only after the final wait call.
                if (cancellationToken?.IsCancellationRequested == true)
                {
                    break;
                }
            }

            taskHelper.WaitForTaskListToComplete(tasks, 0);
            cancellationToken?.ThrowIfCancellationRequested();
        }

        private void TransmitNewTalvalixAddressContainerResources(List<Container> talvalixResourceContainerList, CancellationToken? cancellationToken = null)
        {
            foreach (var talvalixResourceContainer in talvalixResourceContainerList)
            {
                // Stops starting further containers; the caller's loop then breaks at its next
                // check and throws after its final wait.
                if (cancellationToken?.IsCancellationRequested == true)
                {
                    break;
                }

                tasks.Add(Task.Run(async () =>
                {
                    // The awaited method catches and logs its own failures, so a creation error
                    // does not surface through this task.
                    await TransmitNewTalvalixAddressContainerResource(talvalixResourceContainer);
                }));

                taskHelper.WaitForTaskListToComplete(tasks, 10);
            }
        }

        /// <summary>
        /// Never throws: every failure after the retries is written to the log, so callers continue
        /// with the next container. Returns whether the container was deleted.
        /// </summary>
        private async Task<bool> DeleteESalesResource(Container eSalesResourceContainer)
        {
            LogEvent logEvent = Log.From(GetType())
                .As(LogLevel.Information)
                .Concerning("Adressdatenabgleich")
                .Stating($"Der Behälter am Lieferort wird gelöscht, da er in Talvalix nicht mehr vorhanden ist.")
                .With("Portal resource ID", eSalesResourceContainer.Id)
                .Raise();

            logEventDispatcher?.Signal(logEvent);

            try
            {
                // Passes 5 as the retry count for RecoverableEndpointException, with the
                // executer's default delay between attempts.
                await TaskBatchExecuter.RetryOnExceptionAsync<RecoverableEndpointException>(5, () =>  resourceContainerConnector.Delete(eSalesResourceContainer), TaskBatchExecuter.DefaultDelayPerAttempt);
                return true;
            }
            catch (Exception ex)
            {
                var logError = Log.From(GetType())
                    .As(LogLevel.Fatal)
                    .Concerning("Adressdatenabgleich")
                    .Stating($"Der Behälter am Lieferort mit der Talvalix Lieferort ID '{eSalesResourceContainer.AddressId}' konnte nicht aus dem Portal gelöscht werden. {ex.Message}")
                    .With("Portal ID", eSalesResourceContainer.Id)
                    .With("Talvalix address container ID", eSalesResourceContainer.ErpId)
                    .Raise();

                logEventDispatcher?.Signal(logError);
                return false;
            }
        }

        private async Task TransmitNewTalvalixAddressContainerResource(Container talvalixResourceContainer)
        {
            // Declared outside the try so the catch can tell whether the portal already returned
            // an object that has to be removed again.
            Container? createdESalesResource = null;

            try
            {
                createdESalesResource = await TaskBatchExecuter.RetryOnExceptionAsync<Container, RecoverableEndpointException>(5, () => resourceContainerConnector.Create(talvalixResourceContainer), TaskBatchExecuter.DefaultDelayPerAttempt);
                // A result without an Id cannot be linked back; the throw routes it to the catch
                // below.
                if (createdESalesResource?.Id == null)
                {
                    throw new ServiceException("Keine ID vom Portal zurückgemeldet");
                }

                // Stores the portal's returned container, which carries the new Id, through the
                // ERP repository.
                containerResourceRepository.Store(createdESalesResource);

                var logEvent = Log.From(GetType())
                    .As(LogLevel.Information)
                    .Concerning("Adressdatenabgleich")
                    .Stating($"Der Behälter am Lieferort wurde erfolgreich an das Portal übertragen.")
                    .With("Talvalix ID", talvalixResourceContainer.ErpId)
                    .With("New Portal ID", createdESalesResource.Id)
                    .Raise();

                logEventDispatcher?.Signal(logEvent);
            }
            catch (Exception ex) {

                // If the portal returned an object but the Id check or Store failed, the portal
                // copy is deleted again; a failure before the create returned leaves nothing to
                // undo.
                if (createdESalesResource != null)
                {
                    await DeleteESalesResource(createdESalesResource);
                }

                var logError = Log.From(GetType())
                    .As(LogLevel.Fatal)
                    .Concerning("Adressdatenabgleich")
                    .Stating($"Der Behälter am Lieferort mit der Talvalix Lieferort ID '{talvalixResourceContainer.AddressId}' konnte nicht an das Portal übertragen werden. {ex.Message}")
                    .With("Talvalix address container ID", talvalixResourceContainer.ErpId)
                    .With("Talvalix container ID", talvalixResourceContainer.ContainerId)
                    .With("Talvalix address ID", talvalixResourceContainer.AddressId)
                    .Raise();

                logEventDispatcher?.Signal(logError);
            }
        }
    }

    /// <summary>
    /// Raised when the portal's create reply carries no Id; in the shown code it is thrown and
    /// caught within TransmitNewTalvalixAddressContainerResource.
    /// </summary>
    public class ServiceException : Exception
    {
        public ServiceException(string message) : base(message) { }
    }
}
