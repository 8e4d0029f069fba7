/*
 * Synchronises product master data between the local material repository and the sales portal
 * through the product API connector, in three separate operations. TransmitAllProducts pushes
 * every local product: those without a portal Id are created and the rest are updated, each as a
 * Task.Run job added to a shared task list that the task helper waits on. RequestAllProducts pulls
 * bulkgoods and then wastetypes from the portal and stores those that carry both an ERP Id and an
 * AvaL-ID. RemoveAbandonedProducts deletes portal entries that the repository reports as abandoned
 * and then unlinks them locally. Most per-item failures are caught and reported through the
 * optional log dispatcher rather than rethrown.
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

namespace Gartenia.VelroNex.Core.Service
{
    public class ProductService : IProductService
    {
        /// <summary>
        /// Local side of every sync direction: it supplies the lists to push or delete and stores
        /// objects returned by the portal.
        /// </summary>
        private IMaterialRepository materialRepository;
        /// <summary>
        /// Portal side: create, update, delete and list calls for bulkgoods and wastetypes.
        /// </summary>
        private IProductApiConnector productApiConnector;

        /// <summary>
        /// Resolved as optional, so it can be null; every log call goes through ?.Signal, which
        /// makes logging silently skipped when no dispatcher is registered.
        /// </summary>
        private readonly IEventDispatcher<LogEvent>? logEventDispatcher;
        /// <summary>
        /// Waits on the shared task list and supplies the static retry helpers used for portal
        /// calls.
        /// </summary>
        private readonly TaskBatchExecuter taskHelper;
        /// <summary>
        /// One list shared by TransmitAllProducts and RemoveAbandonedProducts. This class only ever
        /// adds tasks to it and passes the same instance to the task helper, so running both
        /// methods at once on one instance mixes their tasks.
        /// </summary>
        private readonly List<Task> tasks;

        /// <summary>
        /// The repository and connector are injected, while the dispatcher and task helper are
        /// looked up from the service resolver when the object is constructed.
        /// </summary>
        public ProductService(IMaterialRepository repository, IProductApiConnector connector)
        {
            materialRepository = repository;
            productApiConnector = connector;

            logEventDispatcher = ServiceResolver.ResolveOptional<IEventDispatcher<LogEvent>>();
            taskHelper = ServiceResolver.ResolveRequired<TaskBatchExecuter>();
            tasks = new List<Task>();
        }

        /// <summary>
        /// Überträgt alle für iSales-Konnekt relevanten Materialdaten aus der Talvalix-Datenbank in das Portal.
        /// </summary>
        public void TransmitAllProducts(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null)
        {
            // The whole product list is loaded before any cancellation check or progress setup, so
            // its count fixes the total number of progress steps.
            List<Product> allLocalProducts = materialRepository.GetAll();

            // Throws only if cancellation was already requested while loading; a null token skips
            // the check entirely.
            if(cancellationToken?.IsCancellationRequested == true) cancellationToken?.ThrowIfCancellationRequested();

            // The total is the count of all products, but a step is reported only when a queued
            // job finishes. For example, with 10 products of which 2 are of neither handled type,
            // the reporter would stop at 8 of 10.
            progressReporter?.SetTotalSteps((uint)allLocalProducts.Count);
            progressReporter?.Reset();

            LogEvent msg = Log.From(GetType()).As(LogLevel.Info)
                                .Concerning("Stammdatenabgleich")
                                .Stating($"Es wurden {allLocalProducts.Count} Sorten geladen, die an das Portal zu übertragen sind.").Raise();
            logEventDispatcher?.Signal(msg);

            foreach(Product product in allLocalProducts)
            {
                if(cancellationToken?.IsCancellationRequested == true) break;
                
                // A missing portal Id means the product has never been sent, so it is created; any
                // Id present sends it down the update path instead.
                if(product.Id == null)
                { //produkt neu an Portal übermitteln
                    // The type test is an exact runtime-type match. A product of any other type,
                    // including a subclass of Bulkgood or Wastetype, queues no job at all.
                    if(product.GetType() == typeof(Bulkgood))
                        tasks.Add(Task.Run(async () => 
                        { 
                            // Each lambda captures its own product, because foreach declares a
                            // fresh loop variable on every iteration. The transmit methods catch
                            // and log their own failures, so one failing product does not stop the
                            // others.
                            await TransmitNewBulkgood((Bulkgood)product);
                            progressReporter?.Step();
                        }));
                    else if(product.GetType() == typeof(Wastetype))
                        tasks.Add(Task.Run(async () => 
                        { 
                            await TransmitNewWastetype((Wastetype)product);
                            progressReporter?.Step();
                        }));
                }
                else
                { //bereits an Portal übermitteltes Produkt aktualisieren
                    // Same type dispatch as above, but for products that already have a portal Id.
                    if(product.GetType() == typeof(Bulkgood))
                        tasks.Add(Task.Run(async () => 
                        { 
                            await TransmitBulkgoodUpdate((Bulkgood)product);
                            progressReporter?.Step();
                        }));
                    else if(product.GetType() == typeof(Wastetype))
                        tasks.Add(Task.Run(async () => 
                        { 
                            await TransmitWastetypeUpdate((Wastetype)product);
                            progressReporter?.Step();
                        }));
                }

                // The task list is handed to the task helper with 10 after each product is queued,
                // interleaving waiting with queueing.
                taskHelper.WaitForTaskListToComplete(tasks, 10);
            }

            // Called with 0 once the loop has ended, including after a cancellation break, so jobs
            // that were already queued are waited on before the cancellation exception below.
            taskHelper.WaitForTaskListToComplete(tasks, 0);

            // Cancellation is rethrown only after the wait, so the caller sees the exception even
            // though the queued work was still handled.
            if(cancellationToken?.IsCancellationRequested == true) cancellationToken?.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Überträgt alle ausstehenden Stammdaten-Anpassungen vom Portal an das Talvalix.
        /// </summary>
        public async Task RequestAllProducts(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null)
        {
            // Checks cancellation once before any portal call; a null token means the call can
            // never be cancelled.
            cancellationToken?.ThrowIfCancellationRequested();

            // The two phases run one after the other, and each phase resets the progress reporter
            // to its own count. For example, with 3 bulkgoods and 5 wastetypes the reporter counts
            // 3 steps, then restarts at 0 of 5.
            await RequestAllBulkgoods(cancellationToken, progressReporter);
            await RequestAllWastetypes(cancellationToken, progressReporter);
        }

        private async Task RequestAllWastetypes(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null)
        {
            // The whole wastetype list is fetched before the first cancellation check, so a cancel
            // during the download takes effect only after it completes.
            List<Wastetype> allModifiedWastetypes = await productApiConnector.GetAllWastetypes();

            cancellationToken?.ThrowIfCancellationRequested();
            progressReporter?.SetTotalSteps((uint)allModifiedWastetypes.Count);
            progressReporter?.Reset();

            LogEvent msg = Log.From(GetType()).As(LogLevel.Info)
                                .Concerning("Stammdatenabgleich")
                                .Stating($"Es wurden {allModifiedWastetypes.Count} Abfallfraktionen vom Portal abgerufen, die in Talvalix zu aktualisieren sind.").Raise();
            logEventDispatcher?.Signal(msg);

            foreach(Wastetype wastetype in allModifiedWastetypes)
            {
                // Unlike the push direction, cancellation here throws at once in the middle of the
                // loop instead of breaking out and finishing.
                cancellationToken?.ThrowIfCancellationRequested();

                // An item is stored only when both the ERP Id and the AvaL-ID are non-empty; any
                // other item still counts as a progress step but changes nothing locally.
                if(!string.IsNullOrEmpty(wastetype.ErpId) && !string.IsNullOrEmpty(wastetype.AvalId))
                { //wenn AvaL-ID aktualisiert wurde, aktualisieren wir die lokale Abfallfraktion auch
                    StoreAvalIdOfExistingProduct(wastetype);
                }

                progressReporter?.Step();
            }
        }

        /// <summary>
        /// Entfernt alle Materialien aus dem Portal, die nicht mehr im Talvalix vorkommen.
        /// </summary>
        public void RemoveAbandonedProducts(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null)
        {
            // The repository decides which products count as abandoned; this method only deletes
            // what it is given.
            List<Product> abandonedProducts = materialRepository.GetAbandonedESalesReferences();

            if(cancellationToken?.IsCancellationRequested == true) cancellationToken?.ThrowIfCancellationRequested();

            progressReporter?.SetTotalSteps((uint)abandonedProducts.Count);
            progressReporter?.Reset();

            foreach(Product deletedProduct in abandonedProducts)
            {
                // Deletion comes first and unlinking second. If DeleteESalesProduct throws after
                // its retries, the unlink and the progress step are both skipped, and the
                // exception stays in this task rather than reaching the loop.
                tasks.Add(Task.Run(async () => 
                {
                    await DeleteESalesProduct(deletedProduct);
                    materialRepository.UnlinkExternalReference(deletedProduct);

                    progressReporter?.Step();
                }));

                taskHelper.WaitForTaskListToComplete(tasks, 10);
                // Cancellation is checked after the current product has been queued and waited on,
                // so at least one deletion is started before the loop can stop.
                if(cancellationToken?.IsCancellationRequested == true) break;
            }

            // Final wait with 0 after the loop, so queued deletions are handled before the
            // cancellation check below.
            taskHelper.WaitForTaskListToComplete(tasks, 0);

            if(cancellationToken?.IsCancellationRequested == true) cancellationToken?.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// There is no try/catch here, so any exception the retry helper lets through propagates to
        /// the caller's task.
        /// </summary>
        private async Task DeleteESalesProduct(Product localProduct)
        {
            // Delete is retried with a count of 5 and the default delay for
            // RecoverableEndpointException. A product of neither exact type sends no request but
            // still reaches the log entry below.
            if(localProduct.GetType() == typeof(Bulkgood))
                await TaskBatchExecuter.RetryOnExceptionAsync<RecoverableEndpointException>(5, () => productApiConnector.Delete((Bulkgood)localProduct), TaskBatchExecuter.DefaultDelayPerAttempt);
            else if(localProduct.GetType() == typeof(Wastetype))
                await TaskBatchExecuter.RetryOnExceptionAsync<RecoverableEndpointException>(5, () => productApiConnector.Delete((Wastetype)localProduct), TaskBatchExecuter.DefaultDelayPerAttempt);
            
            LogEvent msg = Log.From(GetType()).As(LogLevel.Info)
                                .Concerning("Stammdatenabgleich")
                                .Stating($"Die Sorte wurde im Portal gelöscht, da in Talvalix nicht mehr existent.")
                                    .With("Portal resource ID", localProduct.Id).Raise();
            logEventDispatcher?.Signal(msg);
        }

        private async Task RequestAllBulkgoods(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null)
        {
            List<Bulkgood> allModifiedBulkgoods = await productApiConnector.GetAllBulkgoods();

            cancellationToken?.ThrowIfCancellationRequested();
            progressReporter?.SetTotalSteps((uint)allModifiedBulkgoods.Count);
            progressReporter?.Reset();

            LogEvent msg = Log.From(GetType()).As(LogLevel.Info)
                                .Concerning("Stammdatenabgleich")
                                .Stating($"Es wurden {allModifiedBulkgoods.Count} Sorten vom Portal abgerufen, die in Talvalix zu aktualisieren sind.").Raise();
            logEventDispatcher?.Signal(msg);

            foreach(Bulkgood bulkgood in allModifiedBulkgoods)
            {
                cancellationToken?.ThrowIfCancellationRequested();

                if(!string.IsNullOrEmpty(bulkgood.ErpId) && !string.IsNullOrEmpty(bulkgood.AvalId))
                { //wenn AvaL-ID aktualisiert wurde, aktualisieren wir das lokale Material auch
                    StoreAvalIdOfExistingProduct(bulkgood);
                }
                
                progressReporter?.Step();
            }
        }

        /// <summary>
        /// Stores the whole portal object, not only its AvaL-ID. A failed store is logged as
        /// reportable with instructions to enter the AvaL-ID by hand, and is not rethrown, so the
        /// caller's loop continues with the next item.
        /// </summary>
        private void StoreAvalIdOfExistingProduct(Product product)
        {
            try
            {
                materialRepository.Store(product);
                LogEvent msg = Log.From(GetType()).As(LogLevel.Info)
                                    .Concerning("Stammdatenabgleich")
                                    .Stating("Die AvaL-ID der Sorte wurde in Talvalix aktualisiert.")
                                        .With("Talvalix ID", product.ErpId).With("Portal ID", product.Id).Raise();
                logEventDispatcher?.Signal(msg);
            }
            catch (Exception exc)
            {
                LogEvent msg = Log.From(GetType()).As(LogLevel.Error)
                                    .Concerning("Stammdatenabgleich")
                                    .Stating($"Die AvaL-ID '{product.AvalId}' der Sorte mit der Nummer '{product.ErpId}' konnte in Talvalix nicht gespeichert werden. {exc.Message}")
                                        .With("Talvalix ID", product.ErpId).With("Portal ID", product.Id)
                                        .AsReportableWith($"Hinterlegen Sie manuell die AvaL-ID '{product.AvalId}' an der Sorte mit der Nummer '{product.ErpId}'.").Raise();
                logEventDispatcher?.Signal(msg);
            }
        }

        /// <summary>
        /// Transfer einer neuen Sorte
        /// </summary>
        /// <param name="product">Zu Talvalix-Sorte, die an das Portal übertragen werden soll</param>
        private async Task TransmitNewBulkgood(Bulkgood product)
        {
            // Declared outside the try so the catch block can tell whether the portal already
            // created the record.
            Bulkgood? createdESalesProduct = null;
            try
            {
                // Create is retried with a count of 5 on RecoverableEndpointException. A create
                // that returns no Id is turned into a ServiceException, which falls into this
                // method's own catch.
                createdESalesProduct = await TaskBatchExecuter.RetryOnExceptionAsync<Bulkgood, RecoverableEndpointException>(5, () => productApiConnector.Create(product), TaskBatchExecuter.DefaultDelayPerAttempt);
                if(createdESalesProduct?.Id == null) throw new ServiceException("Keine ID vom Portal zurückgemeldet");

                // Storing the object the portal returned, rather than the input, means the stored
                // object carries the new portal Id that the Id check above guarantees.
                materialRepository.Store(createdESalesProduct);
                LogEvent msg = Log.From(GetType()).As(LogLevel.Info)
                                    .Concerning("Stammdatenabgleich")
                                    .Stating("Das Material wurde erfolgreich an das Portal übertragen.").With("Talvalix ID", product.ErpId).With("New Portal ID", createdESalesProduct?.Id).Raise();
                logEventDispatcher?.Signal(msg);
            }
            catch(Exception exc)
            {
                // Compensating delete, which only acts when the portal did create the record. If
                // the store fails after a successful create, the portal record is removed again;
                // if the portal returned an object without an Id, RemoveTransmittedBulkgood finds
                // no Id and sends nothing.
                if(createdESalesProduct != null) await RemoveTransmittedBulkgood(createdESalesProduct);

                LogEvent msg = Log.From(GetType()).As(LogLevel.Error)
                                    .Concerning("Stammdatenabgleich")
                                    .Stating($"Das Material mit der Nummer '{product.ErpId}' konnte nicht an das Portal übertragen werden. {exc.Message}")
                                        .With("Talvalix ID", product.ErpId)
                                        .AsReportableWith("Sofern Fehler während der API-Kommunikation aufgetreten sind, beheben Sie diese wenn möglich und führen Sie die Stammdatenübertragung erneut aus.").Raise();
                logEventDispatcher?.Signal(msg);
            }
        }

        /// <summary>
        /// Transfer einer neuen Abfallfraktion
        /// </summary>
        /// <param name="product">Zu Talvalix-Abfallfraktion, die an das Portal übertragen werden soll</param>
        private async Task TransmitNewWastetype(Wastetype product)
        {
            Wastetype? createdESalesProduct = null;
            try
            {
                // Same create, Id check, store and rollback sequence as for bulkgoods, using the
                // wastetype connector overloads.
                createdESalesProduct = await TaskBatchExecuter.RetryOnExceptionAsync<Wastetype, RecoverableEndpointException>(5, () => productApiConnector.Create(product), TaskBatchExecuter.DefaultDelayPerAttempt);
                if(createdESalesProduct?.Id == null) throw new ServiceException("Keine ID vom Portal zurückgemeldet");

                materialRepository.Store(createdESalesProduct);
                LogEvent msg = Log.From(GetType()).As(LogLevel.Info)
                                    .Concerning("Stammdatenabgleich")
                                    .Stating("Der Stoff wurde erfolgreich an das Portal übertragen.").With("Talvalix ID", product.ErpId).With("New Portal ID", createdESalesProduct?.Id).Raise();
                logEventDispatcher?.Signal(msg);
            }
            catch(Exception exc)
            {
                // Rolls back the portal record when a later step failed; see the bulkgood
                // counterpart for which cases actually send a delete.
                if(createdESalesProduct != null) await RemoveTransmittedWastetype(createdESalesProduct);

                LogEvent msg = Log.From(GetType()).As(LogLevel.Error)
                                    .Concerning("Stammdatenabgleich")
                                    .Stating($"Die Abfallfraktion mit der Nummer '{product.ErpId}' konnte nicht an das Portal übertragen werden. {exc.Message}")
                                        .With("Talvalix ID", product.ErpId)
                                        .AsReportableWith("Sofern Fehler während der API-Kommunikation aufgetreten sind, beheben Sie diese wenn möglich und führen Sie die Stammdatenübertragung erneut aus.").Raise();
                logEventDispatcher?.Signal(msg);
            }
        }

        /// <summary>
        /// A single delete attempt with no retry. Failure is not rethrown but logged as reportable,
        /// asking for the portal entry to be removed by hand.
        /// </summary>
        private async Task RemoveTransmittedBulkgood(Bulkgood createdESalesProduct)
        {
            try
            {
                // Deletes only when an Id is present, since without one there is nothing
                // addressable on the portal.
                if(createdESalesProduct?.Id != null) await productApiConnector.Delete(createdESalesProduct);
            }
            catch(Exception exc)
            {
                LogEvent msg = Log.From(GetType()).As(LogLevel.Error)
                                    .Concerning("Stammdatenabgleich")
                                    .Stating("Das Material mit der Nummer '" + createdESalesProduct.ErpId + "' konnte nicht aus dem Portal gelöscht werden. " + exc.Message)
                                        .With("Portal ID", createdESalesProduct.Id)
                                        .AsReportableWith("Löschen Sie das Material, sofern vorhanden, manuell aus dem Portal.").Raise();
                logEventDispatcher?.Signal(msg);
            }
        }

        /// <summary>
        /// Wastetype counterpart of the rollback above: one attempt, no retry, and failures
        /// reported for manual cleanup.
        /// </summary>
        private async Task RemoveTransmittedWastetype(Wastetype createdESalesProduct)
        {
            try
            {
                if(createdESalesProduct?.Id != null) await productApiConnector.Delete(createdESalesProduct);
            }
            catch(Exception exc)
            {
                LogEvent msg = Log.From(GetType()).As(LogLevel.Error)
                                    .Concerning("Stammdatenabgleich")
                                    .Stating("Die Abfallfraktion mit der Nummer '" + createdESalesProduct.ErpId + "' konnte nicht aus dem Portal gelöscht werden. " + exc.Message)
                                        .With("Portal ID", createdESalesProduct.Id)
                                        .AsReportableWith("Löschen Sie die Abfallfraktion, sofern vorhanden, manuell aus dem Portal.").Raise();
                logEventDispatcher?.Signal(msg);
            }
        }

        /// <summary>
        /// Aktualisiert ein bereits an das Portal übertragenes Material mit seinen neuen Daten.
        /// </summary>
        /// <param name="product">Talvalix-Sorte, die im Portal aktualisiert werden soll</param>
        private async Task TransmitBulkgoodUpdate(Bulkgood product)
        {
            try
            {
                // Update is retried with a count of 5 on RecoverableEndpointException before the
                // catch below sees the failure.
                Bulkgood updatedESalesProduct = await TaskBatchExecuter.RetryOnExceptionAsync<Bulkgood, RecoverableEndpointException>(5, () => productApiConnector.Update(product), TaskBatchExecuter.DefaultDelayPerAttempt);

                // Stores what the portal returned, not the local input, so portal-side values end
                // up in the ERP.
                materialRepository.Store(updatedESalesProduct);
                LogEvent msg = Log.From(GetType()).As(LogLevel.Info)
                                    .Concerning("Stammdatenabgleich")
                                    .Stating("Das Material wurde im Portal aktualisiert.").With("Talvalix ID", product.ErpId).With("Portal ID", product.Id).Raise();
                logEventDispatcher?.Signal(msg);
            }
            catch(Exception exc)
            {
                // A failed update is logged as reportable and not rethrown. There is no rollback,
                // and the local record is left unchanged by this method.
                LogEvent msg = Log.From(GetType()).As(LogLevel.Error)
                                    .Concerning("Stammdatenabgleich")
                                    .Stating("Das Material mit der Nummer '" + product.ErpId + "' konnte im Portal nicht aktualisiert werden. " + exc.Message)
                                        .With("Talvalix ID", product.ErpId)
                                        .AsReportableWith("Sofern Fehler während der API-Kommunikation aufgetreten sind, beheben Sie diese wenn möglich.").Raise();
                logEventDispatcher?.Signal(msg);
            }
        }

        /// <summary>
        /// Aktualisiert eine bereits an das Portal übertragene Abfallfraktion mit seinen neuen Daten.
        /// </summary>
        /// <param name="product">Talvalix-Abfallfraktion, die im Portal aktualisiert werden soll</param>
        private async Task TransmitWastetypeUpdate(Wastetype product)
        {
            try
            {
                // Retried update for wastetypes, with the same count and delay as bulkgoods.
                Wastetype updatedESalesProduct = await TaskBatchExecuter.RetryOnExceptionAsync<Wastetype, RecoverableEndpointException>(5, () => productApiConnector.Update(product), TaskBatchExecuter.DefaultDelayPerAttempt);
                
                // As with bulkgoods, the portal's returned object is what gets stored locally.
                materialRepository.Store(updatedESalesProduct);
                LogEvent msg = Log.From(GetType()).As(LogLevel.Info)
                                    .Concerning("Stammdatenabgleich")
                                    .Stating("Der Stoff wurde im Portal aktualisiert.").With("Talvalix ID", product.ErpId).With("Portal ID", product.Id).Raise();
                logEventDispatcher?.Signal(msg);
            }
            catch(Exception exc)
            {
                // Failures are reported and swallowed, so the calling job still reports its
                // progress step.
                LogEvent msg = Log.From(GetType()).As(LogLevel.Error)
                                    .Concerning("Stammdatenabgleich")
                                    .Stating("Der Stoff mit der Nummer '" + product.ErpId + "' konnte im Portal nicht aktualisiert werden. " + exc.Message)
                                        .With("Talvalix ID", product.ErpId)
                                        .AsReportableWith("Sofern Fehler während der API-Kommunikation aufgetreten sind, beheben Sie diese wenn möglich.").Raise();
                logEventDispatcher?.Signal(msg);
            }
        }
    }
}
