using Gartenia.VelroNex.Core.Talvalix.Api;
using Gartenia.VelroNex.Core.ESales.Api;
using Gartenia.VelroNex.Core.Service.Api;
using Gartenia.ESales.ApiConnector.Models.Catalog;
using Gartenia.Util.Events;
using Gartenia.Util.Logging;
using Gartenia.Util.ProgressReporting;
using Gartenia.Util.Servicing;
using Gartenia.Util.Tasks;

namespace Gartenia.VelroNex.Core.Service;

/// <summary>
/// A service to manage order type references between Talvalix and eSalesHub.
/// </summary>
public class OrderTypeService : IOrderTypeService
{
    //- PRIVATE FIELDS

    private IOrderTypeRepository talvalixOrderTypeRepository;
    private IOrderTypeApiConnector eSalesOrderTypeConnector;
    private readonly IEventDispatcher<LogEvent>? logEventDispatcher;
    private readonly TaskBatchExecuter taskHelper;
    private readonly List<Task> tasks;

    //- PRIVATE METHODS

    /// <summary>
    /// Stores the requested order type in Talvalix.
    /// </summary>
    /// <param name="eSalesOrderType"> The order type from eSalesHub.</param>
    /// <param name="talvalixOrderTypes"> The order types from Talvalix.</param>
    private void StoreRequestedOrderType(OrderType eSalesOrderType, List<OrderType> talvalixOrderTypes)
    {
        // Finds the first Talvalix order type with the same code. If codes repeat in Talvalix, only
        // the first match is linked. A null Code on a Talvalix record would throw here.
        OrderType talvalixOrderType = talvalixOrderTypes.Find(o => o.Code.Equals(eSalesOrderType.Code));
        if(null == talvalixOrderType)
        {
            LogEvent logEvent = Log.From(GetType()).As(LogLevel.Warning).Concerning("Stammdatenabgleich").Stating( $"Die Auftragsart '{eSalesOrderType.Code}' konnt nicht in Talvalix referenziert werden, da sie nicht in Talvalix existiert.").With("Portal ID", eSalesOrderType.Id).Raise();
            logEventDispatcher?.Signal(logEvent);
        }
        else
        {
            // Only continue if the codes match.
            // That should be the case, because we query per Code.
            if (eSalesOrderType.Code == talvalixOrderType.Code)
            {
                // Only convert link, if a ID is not set yet. In order to cover identity edge cases
                // only the request which succeeds at first is recognized.
                if (!talvalixOrderType.Id.HasValue)
                {
                    try
                    {
                        // The id is set on the object from the list that was loaded once. A later
                        // portal order type with the same code sees HasValue and is skipped; if
                        // Store fails, the id is taken back so that a later one can be linked.
                        talvalixOrderType.Id = eSalesOrderType.Id;
                        talvalixOrderTypeRepository.Store(talvalixOrderType);
                        LogEvent logEvent = Log.From(GetType()).As(LogLevel.Info).Concerning("Stammdatenabgleich").Stating("Die Auftragsart wurde erfolgreich in Talvalix referenziert.").With("Talvalix OrderType", talvalixOrderType.ErpId).With("Portal OrderType", eSalesOrderType.Id).Raise();
                        logEventDispatcher?.Signal(logEvent);
                    }
                    catch (Exception ex)
                    {
                        talvalixOrderType.Id = null;
                        LogEvent logEvent = Log.From(GetType()).As(LogLevel.Error).Concerning("Stammdatenabgleich").Stating($"Die Auftragsart '{eSalesOrderType.Code}' konnte nicht in Talvalix referenziert werden. {ex.Message}").With("Talvalix OrderType", talvalixOrderType.ErpId).With("Portal OrderType", eSalesOrderType.Id).Raise();
                        logEventDispatcher?.Signal(logEvent);
                    }
                }
            }
        }
    }

    //--> INSTANCE CONSTRUCTOR

    /// <summary>
    /// Creates an OrderTypeService.
    /// </summary>
    /// <param name="repository"> The Talvalix repository instance to use.</param>
    /// <param name="connector"> The eSalesHub connector instance to use.</param>
    public OrderTypeService(IOrderTypeRepository repository, IOrderTypeApiConnector connector)
    {
        talvalixOrderTypeRepository = repository;
        eSalesOrderTypeConnector = connector;

        logEventDispatcher = ServiceResolver.ResolveOptional<IEventDispatcher<LogEvent>>();
        taskHelper = ServiceResolver.ResolveRequired<TaskBatchExecuter>();
        tasks = new();
    }

    //--> PUBLIC METHODS

    /// <summary>
    /// Requests all order types from the portal and stores them in Talvalix.
    /// </summary>
    /// <param name="cancellationToken"> Used to cancel the operation.</param>
    /// <param name="progressReporter"> Used to report the progress of the operation.</param>
    /// <exception cref="OperationCanceledException"> Thrown if the operation is cancelled.</exception>
    public async Task RequestAllOrderTypes(CancellationToken? cancellationToken = null, IProgressReporter? progressReporter = null)
    {
        // Talvalix order types are loaded once before the loop and are not reloaded for each portal
        // order type.
        List<OrderType> talvalixOrderTypes = talvalixOrderTypeRepository.GetAll();
        cancellationToken?.ThrowIfCancellationRequested();

        List<OrderType> eSalesOrderTypes = await eSalesOrderTypeConnector.GetAll();
        cancellationToken?.ThrowIfCancellationRequested();

        // Sets the total steps to the number of portal order types, one step per call below. With
        // an empty list the total is zero.
        progressReporter?.SetTotalSteps((uint)eSalesOrderTypes.Count);
        progressReporter?.Reset();

        LogEvent logEvent = Log.From(GetType()).As(LogLevel.Info).Concerning("Stammdatenabgleich").Stating($"Es wurden {eSalesOrderTypes.Count} Auftragsarten vom Portal abgerufen, die in Talvalix zu importieren sind.").Raise();
        logEventDispatcher?.Signal(logEvent);

        // Store Requested OrderTypes in Talvalix sequentially.
        foreach (OrderType requestedOrderType in eSalesOrderTypes)
        {
            // Checked before each order type, so every order type already processed stays stored
            // when cancellation is thrown.
            cancellationToken?.ThrowIfCancellationRequested();

            StoreRequestedOrderType(requestedOrderType, talvalixOrderTypes);
            progressReporter?.Step();
        }
    }

    /// <summary>
    /// Unlinks orphaned order types, i.e. those references in Talvalix that exist but can de deleted in eSalesHub.
    /// </summary>
    /// <param name="cancellationToken"> Used to cancel the operation.</param>
    /// <param name="progressReporter"> Used to report the progress of the operation.</param>
    /// <exception cref="OperationCanceledException"> Thrown if the operation is cancelled.</exception>
    public async Task UnlinkOrphanedOrderTypes(CancellationToken? cancellationToken, IProgressReporter? progressReporter = null)
    {
        // The repository decides which references count as abandoned. This service only unlinks
        // the records it returns.
        List<OrderType> abandonedOrderTypes = talvalixOrderTypeRepository.GetAbandonedESalesReferences();
        cancellationToken?.ThrowIfCancellationRequested();

        progressReporter?.SetTotalSteps((uint)abandonedOrderTypes.Count);
        progressReporter?.Reset();

        foreach (OrderType orphanedOrderType in abandonedOrderTypes)
        {
            // Each unlink runs as its own task in the shared tasks list. Progress is stepped
            // inside the task, so steps may be reported out of order.
            tasks.Add(Task.Run(async () => { talvalixOrderTypeRepository.UnlinkExternalReference(orphanedOrderType); progressReporter?.Step(); }));
            // Waits on the tasks list with a limit of 10 before the next task is queued, which
            // keeps the number of unlinks running at once in check.
            taskHelper.WaitForTaskListToComplete(tasks, 10);

            // Cancellation ends the loop without throwing at once, so tasks already started can
            // finish first. The throw comes after the final wait.
            if (cancellationToken?.IsCancellationRequested ?? false)
            {
                break;
            }
        }
        // Waits for the tasks still running after the loop, so no unlink is still in progress when
        // the method returns or when cancellation is thrown below.
        taskHelper.WaitForTaskListToComplete(tasks, 0);
        cancellationToken?.ThrowIfCancellationRequested();
    }
}
