/*
 * Keeps the portal's weighing receipts in step with the local repository: it sends receipts that
 * are not yet on the portal and deletes portal copies whose local counterpart is gone. Both public
 * methods load a list from the repository, run one background task per receipt, add each task to
 * one shared list, and let the TaskBatchExecuter wait on that list inside the loop and after it.
 * Failures for a single receipt are logged through the optional dispatcher instead of being
 * thrown, so the rest of the batch goes on. Cancellation stops further scheduling and is thrown
 * only after the final wait.
 */
using Gartenia.Util.Tasks;
using Gartenia.Util.Events;
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;
using Gartenia.Util.ProgressReporting;
using Gartenia.VelroNex.Core.Service.Api;
using Gartenia.VelroNex.Core.Talvalix.Api;
using Gartenia.VelroNex.Core.ESales.Api;
using Gartenia.ESales.ApiConnector.Endpoints;
using Gartenia.ESales.ApiConnector.Models.DisposalVerification;

namespace Gartenia.VelroNex.Core.Service
{
    /// <summary>
    /// Provides the services concerning WeighingReceipts.
    /// </summary>
    public class WeighingReceiptService : IWeighingReceiptService
    {
        /// <summary>
        /// Initializes a new instance of a WeighingReceiptService.
        /// </summary>
        /// <param name="weighingReceiptRepository">
        /// An IWeighingReceiptRepository variable that references a Talvalix WeighingReceiptRepository instance.
        /// </param>
        /// <param name="connector">
        /// An IWeighingReceiptApiConnector variable that references a WeighingReceiptApiConnector instance.
        /// </param>
        public WeighingReceiptService(IWeighingReceiptRepository weighingReceiptRepository, IWeighingReceiptApiConnector connector)
        { /* WeighingReceiptService */
            this.weighingReceiptRepository = weighingReceiptRepository;
            weighingReceiptApiConnector = connector;

            // Optional: every log signal in this class goes through ?. and is dropped when no
            // dispatcher is registered.
            logEventDispatcher = ServiceResolver.ResolveOptional<IEventDispatcher<LogEvent>>();
            taskHelper = ServiceResolver.ResolveRequired<TaskBatchExecuter>();

            // Created once and shared by both public methods and by every run on this instance.
            tasks = [];
        } /* WeighingReceiptService */


        /// <summary>
        /// Transmits all locally stored weighing receipts of customers who's weighing receipts data is to be transmitted
        /// and that have not been transmitted to the portal yet.
        /// </summary>
        public void TransmitAllWeighingReceipts(CancellationToken? cancellationToken = default, IProgressReporter? progressReporter = null)
        { /* TransmitAllWeighingReceipts */
            // Taken once before loading, so every receipt stored during this run gets the same
            // timestamp: the start of the run, not its own send time.
            transmissionExecutionDateTime = DateTime.Now;

            // Picks receipts of portal customers that were never sent or were changed after the
            // last send. For example, LastAnPortal 10:00 with UpdDatum 11:00 is selected.
            List<WeighingReceipt> weighingReceipts = weighingReceiptRepository.GetAllMatching("Kunde.PortalJN = 'J' AND (Wgs.LastAnPortal IS NULL OR Wgs.LastAnPortal < Wgs.UpdDatum)");

            // Thrown, not a break: a cancellation during the load aborts before anything is logged
            // or sent.
            cancellationToken?.ThrowIfCancellationRequested();

            LogEvent infoLogEvent = Log.From(GetType()).As(LogLevel.Information).Concerning("Wiegescheindatenabgleich").
                Stating($"Es wurden {weighingReceipts.Count} Wiegescheine geladen, die an das Portal zu übertragen sind.").Raise();

            logEventDispatcher?.Signal(infoLogEvent);
            progressReporter?.SetTotalSteps((uint)weighingReceipts.Count);
            progressReporter?.Reset();

            foreach (WeighingReceipt weighingReceipt in weighingReceipts)
            { /* foreach */
                // Checked before scheduling: once cancellation is requested, no further receipts
                // are queued, but tasks already started are still waited on below.
                if (cancellationToken?.IsCancellationRequested is true)
                    break;

                // Only receipts without a portal Id get a task; this method only creates and never
                // patches, so receipts that already carry an Id are skipped.
                if (weighingReceipt.Id is null)
                    tasks.Add(Task.Run(async () => {
                        await TransmitNewWeighingReceipt(weighingReceipt);
                        // TransmitNewWeighingReceipt catches and logs failures raised inside its
                        // try, so a step is counted for a failed receipt as well.
                        progressReporter?.Step();
                    }));
                
                // The loop never awaits the tasks itself; all waiting is delegated to the helper,
                // here with the argument 10 on every pass.
                taskHelper.WaitForTaskListToComplete(tasks, 10);
            } /* foreach */

            // The final wait with 0 comes before the cancellation check, so a cancellation
            // exception is raised only once this call returns.
            taskHelper.WaitForTaskListToComplete(tasks, 0);
            cancellationToken?.ThrowIfCancellationRequested();
        } /* TransmitAllWeighingReceipts */

        public void ClearAbandonedWeighingReceipts(CancellationToken? cancellationToken = default, IProgressReporter? progressReporter = null)
        { /* ClearAbandonedWeighingReceipts */
            // Each entry carries the portal Id that the delete below uses; the local record behind
            // it no longer exists.
            List<WeighingReceipt> deletedWeighingReceipts = weighingReceiptRepository.GetAbandonedESalesReferences();

            cancellationToken?.ThrowIfCancellationRequested();

            progressReporter?.SetTotalSteps((uint)deletedWeighingReceipts.Count);
            progressReporter?.Reset();

            foreach (WeighingReceipt deletedWeighingReceipt in deletedWeighingReceipts)
            { /* foreach */
                tasks.Add(Task.Run(async () => {
                    // RemoveTransmittedWeighingReceipt logs failures and does not rethrow; the local
                    // reference is kept when the delete failed, so a later run tries again.
                    if (await RemoveTransmittedWeighingReceipt(deletedWeighingReceipt))
                        weighingReceiptRepository.UnlinkExternalReference(deletedWeighingReceipt);
                    progressReporter?.Step();
                }));
                
                taskHelper.WaitForTaskListToComplete(tasks, 10);

                // Unlike the transmit loop, cancellation is checked after scheduling and waiting,
                // so the current receipt is always queued before the loop stops.
                if (cancellationToken?.IsCancellationRequested is true)
                    break;
            } /* foreach */

            taskHelper.WaitForTaskListToComplete(tasks, 0);
            cancellationToken?.ThrowIfCancellationRequested();
        } /* ClearAbandonedWeighingReceipts */


        #region PrivateMethods

            private async Task TransmitNewWeighingReceipt(WeighingReceipt weighingReceipt)
            { /* TransmitNewWeighingReceipt */
                // Stays null until Create returns, which lets the catch tell whether a portal copy
                // exists that must be deleted again.
                WeighingReceipt? eSalesWeighingReceipt = null;

                try
                { /* try */
                    // Create is retried with RecoverableEndpointAttempts as the attempt count and
                    // RecoverableEndpointException as the retried exception type.
                    eSalesWeighingReceipt = await TaskBatchExecuter.RetryOnExceptionAsync<WeighingReceipt, RecoverableEndpointException>(RecoverableEndpointAttempts,
                        () => weighingReceiptApiConnector.Create(weighingReceipt), TaskBatchExecuter.DefaultDelayPerAttempt);

                    // Thrown into this method's own catch, where it is logged as a failed
                    // transmission; because the returned object is non-null, the rollback delete
                    // is attempted as well.
                    if (eSalesWeighingReceipt?.Id is null)
                        throw new ServiceException("Keine ID vom Portal zurückgemeldet");

                    // Stored only once a portal Id exists; if storing throws, the catch deletes
                    // the portal copy so that it does not remain without a local link.
                    weighingReceiptRepository.Store(eSalesWeighingReceipt, transmissionExecutionDateTime);

                    LogEvent infoLogEvent = Log.From(GetType()).As(LogLevel.Information).Concerning("Wiegescheindatenabgleich").
                        Stating($"Der Wiegeschein mit der Wiegescheinnummer '{weighingReceipt.ErpId}' wurde erfolgreich an das Portal übertragen.").
                        With("Talvalix ID", weighingReceipt.ErpId).
                        With("Portal ID" , eSalesWeighingReceipt.Id).
                        Raise();

                    logEventDispatcher?.Signal(infoLogEvent);
                } /* try */
                catch (Exception exception)
                { /* catch */ 
                    // The rollback swallows its own errors, so the original failure below is still
                    // logged.
                    if (eSalesWeighingReceipt is not null)
                        await RemoveTransmittedWeighingReceipt(eSalesWeighingReceipt);

                    LogEvent errorLogEvent = Log.From(GetType()).As(LogLevel.Error).Concerning("Wiegescheindatenabgleich").
                        Stating($"Der Wiegeschein mit der Wiegescheinnummer '{weighingReceipt.ErpId}' konnte nicht an das Portal übertragen werden. {exception.Message}").
                        With("Talvalix ID", weighingReceipt.ErpId).
                        AsReportableWith("Sofern Fehler während der API-Kommunikation aufgetreten sind, beheben Sie diese wenn möglich.").
                        Raise();

                    logEventDispatcher?.Signal(errorLogEvent);
                } /* catch */
            } /* TransmitNewWeighingReceipt */

            /// <summary>
            /// Deletes a receipt from the portal by its portal Id; errors are logged and swallowed
            /// so callers keep going. Returns whether the receipt was deleted.
            /// </summary>
            private async Task<bool> RemoveTransmittedWeighingReceipt(WeighingReceipt eSalesWeighingReceipt)
            { /* RemoveTransmittedWeighingReceipt */
                // Logged before the attempt, so it appears whether or not the delete succeeds.
                LogEvent infoLogEvent = Log.From(GetType()).As(LogLevel.Information).Concerning("Wiegescheindatenabgleich").
                    Stating($"Der Wiegeschein wird gelöscht, da er in Talvalix nicht mehr vorhanden ist.").
                    With("Portal resource ID", eSalesWeighingReceipt.Id).
                    Raise();

                logEventDispatcher?.Signal(infoLogEvent);

                try
                { /* try */
                    // The variant without a result type, for a delete that returns no value, with
                    // the same attempt count as creation.
                    await TaskBatchExecuter.RetryOnExceptionAsync<RecoverableEndpointException>(RecoverableEndpointAttempts,
                        () => weighingReceiptApiConnector.Delete(eSalesWeighingReceipt), TaskBatchExecuter.DefaultDelayPerAttempt);
                    return true;
                } /* try */
                catch (Exception exception)
                { /* catch */ 
                    LogEvent errorLogEvent = Log.From(GetType()).As(LogLevel.Error).Concerning("Wiegescheindatenabgleich").
                        Stating($"Der Wiegeschein mit der Talvalix ID '{eSalesWeighingReceipt.Id}' konnte nicht aus dem Portal gelöscht werden. {exception.Message}").
                        With("Portal ID", eSalesWeighingReceipt.Id).
                        With("Talvalix ID", eSalesWeighingReceipt.ErpId).
                        Raise();

                    logEventDispatcher?.Signal(errorLogEvent);
                    // False tells ClearAbandonedWeighingReceipts to keep the local reference; the
                    // rollback call in TransmitNewWeighingReceipt ignores the result.
                    return false;
                } /* catch */
            } /* RemoveTransmittedWeighingReceipt */
            
        #endregion PrivateMethods


        #region PrivateFields

            /// <summary>
            /// The attempt count passed to every retry call in this class, for both create and
            /// delete.
            /// </summary>
            private const int RecoverableEndpointAttempts = 5;

            private IWeighingReceiptRepository weighingReceiptRepository;
            private IWeighingReceiptApiConnector weighingReceiptApiConnector;
            private readonly IEventDispatcher<LogEvent>? logEventDispatcher;
            private readonly TaskBatchExecuter taskHelper;
            /// <summary>
            /// Both public methods add to this same list and pass it to the helper's wait calls.
            /// </summary>
            private readonly List<Task> tasks;
            /// <summary>
            /// Written by TransmitAllWeighingReceipts and read by every transmit task when it
            /// stores its receipt.
            /// </summary>
            private DateTime transmissionExecutionDateTime;

        #endregion PrivateFields
    }
}
