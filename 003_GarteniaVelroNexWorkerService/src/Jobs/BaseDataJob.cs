/*
 * Runs the base-data synchronisation as a single job. It opens a database connection, builds four
 * repositories over it, and obtains the E-Sales connector with its four matching sub-connectors.
 * It then syncs order types, units, products and containers in that order. Each Run method
 * resolves a service for one repository/connector pair, drives its phases, and on error logs and
 * rethrows, so only ExecuteNow turns the outcome into a job state and JobResult. The database
 * connection is disposed on every exit path.
 */
using System.Data;
using Gartenia.VelroNex.Core.Talvalix.Api;
using Gartenia.VelroNex.Core.ESales.Api;
using Gartenia.VelroNex.Core.Service.Api;
using Gartenia.Util.ProgressReporting;
using Gartenia.Util.Servicing;

namespace Gartenia.VelroNex.WorkerService.Jobs;

public class BaseDataJob : Job
{
    /// <summary>
    /// The same text is also used literally as the log source in this class's warning and error
    /// calls.
    /// </summary>
    public BaseDataJob() : base("Stammdatenabgleich")
    {
    }

    /// <summary>
    /// Returns Interrupt when cancelled, Failure on any other exception and Success otherwise. The
    /// start time is recorded first with a null result, and Result is filled in before each return.
    /// </summary>
    public override async Task<JobResult> ExecuteNow(CancellationToken cancellationToken,
        IProgressReporter? progressReporter = null)
    {
        LastExecutionInformation = new JobExecutionInformation(DateTime.UtcNow, null);

        CurrentState = JobState.Running;

        // Declared outside the try so the finally block can reach it. It stays null if
        // cancellation or a failure happens before the connection is opened, which the
        // null-conditional Dispose tolerates.
        IDbConnection? dbConnection = null;

        try
        {
            // Cancellation is checked before each step, so a stop request takes effect between
            // steps. The OperationCanceledException thrown here carries this token, which the
            // catch below uses to choose its message.
            cancellationToken.ThrowIfCancellationRequested();
            dbConnection = CreateOpenDatabaseConnection();

            cancellationToken.ThrowIfCancellationRequested();
            (var orderTypeRepository, var unitRepository, var materialRepository, var containerRepository) =
                GetBaseDataRepositories(dbConnection);

            cancellationToken.ThrowIfCancellationRequested();
            // The provider yields the E-Sales connector from which the four data-type
            // sub-connectors are taken next.
            var garteniaEsalesApiConnectorProvider = ServiceResolver.ResolveRequired<IGarteniaESalesApiConnectorProvider>();
            var garteniaEsalesApiConnector = await garteniaEsalesApiConnectorProvider.Get();

            cancellationToken.ThrowIfCancellationRequested();
            (var orderTypeApiConnector, var unitApiConnector, var productApiConnector, var containerApiConnector) =
                GetBaseDataApiConnectors(garteniaEsalesApiConnector);

            // The four syncs run strictly one after another. Because each Run method rethrows, a
            // failure in one skips all later ones.
            cancellationToken.ThrowIfCancellationRequested();
            await RunOrderTypeService(orderTypeRepository, orderTypeApiConnector, cancellationToken, progressReporter);

            cancellationToken.ThrowIfCancellationRequested();
            await RunUnitService(unitRepository, unitApiConnector, cancellationToken, progressReporter);

            cancellationToken.ThrowIfCancellationRequested();
            await RunProductService(materialRepository, productApiConnector, cancellationToken, progressReporter);

            cancellationToken.ThrowIfCancellationRequested();
            await RunContainerService(containerRepository, containerApiConnector, cancellationToken, progressReporter);
        }
        catch (OperationCanceledException ex)
        {
            // Interrupted is reported only for cancellation. When the cancelled token was actually
            // signalled, the fixed stop message is used. A cancellation whose token was not
            // signalled passes on its own exception message.
            CurrentState = JobState.Interrupted;
            var message = ex.CancellationToken.IsCancellationRequested
                ? "Der VelroNex Worker Service wurde angehalten"
                : ex.Message;
            LastExecutionInformation.Result =
                new JobResult(JobResultType.Interrupt, message);
            return LastExecutionInformation.Result;
        }
        catch (Exception ex)
        {
            // Any other failure returns the job to Idle rather than a separate error state, with
            // the exception message as the result text. The Run methods have already logged it.
            CurrentState = JobState.Idle;
            LastExecutionInformation.Result = new JobResult(JobResultType.Failure, ex.Message);
            return LastExecutionInformation.Result;
        }
        finally
        {
            // Also runs on success, before the Success result below is built.
            dbConnection?.Dispose();
        }

        // Reached only when all four syncs finished without an exception. Success carries an empty
        // message.
        CurrentState = JobState.Idle;
        LastExecutionInformation.Result = new JobResult(JobResultType.Success, "");
        return LastExecutionInformation.Result;
    }

    /// <summary>
    /// Two phases, following the activity labels: first order types from E-Sales to Talvalix, then
    /// unlinking order types deleted in Talvalix. Errors are logged and rethrown.
    /// </summary>
    private async Task RunOrderTypeService(IOrderTypeRepository orderTypeRepository,
        IOrderTypeApiConnector orderTypeApiConnector,
        CancellationToken cancellationToken, IProgressReporter? progressReporter = null)
    {
        try
        {
            var orderTypeService = ServiceResolver
                .ResolveRequired<IOrderTypeService>(orderTypeRepository, orderTypeApiConnector);

            // Each phase sets its activity label and then resets the reporter, so every phase is
            // reported from a reset state under its own name.
            progressReporter?.SetActivityName("Auftragsarten E-Sales > Talvalix");
            progressReporter?.Reset();
            await orderTypeService.RequestAllOrderTypes(cancellationToken, progressReporter);

            progressReporter?.SetActivityName("Gelöschte Auftragsarten Talvalix > E-Sales");
            progressReporter?.Reset();
            await orderTypeService.UnlinkOrphanedOrderTypes(cancellationToken, progressReporter);
        }
        catch (OperationCanceledException)
        {
            // Resetting clears the progress of the aborted phase. Rethrowing lets ExecuteNow
            // record the interruption.
            progressReporter?.Reset();

            LogWarningWithMessage("Stammdatenabgleich", "Synchronisierung der Auftragsarten abgebrochen");
            throw;
        }
        catch (Exception ex)
        {
            // The critical entry carries the sync name and the exception text. Rethrowing lets
            // ExecuteNow turn it into a Failure result.
            LogCriticalErrorWithMessage("Stammdatenabgleich",
                "Synchronisierung der Auftragsarten fehlgeschlagen. " + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Same two-phase pattern as the order-type sync, applied to units: request all from E-Sales,
    /// then unlink units deleted in Talvalix.
    /// </summary>
    private async Task RunUnitService(IUnitRepository unitRepository, IUnitApiConnector unitApiConnector,
        CancellationToken cancellationToken, IProgressReporter? progressReporter = null)
    {
        try
        {
            var unitService = ServiceResolver
                .ResolveRequired<IUnitService>(unitRepository, unitApiConnector);

            progressReporter?.SetActivityName("Einheiten E-Sales > Talvalix");
            progressReporter?.Reset();
            await unitService.RequestAllUnits(cancellationToken, progressReporter);

            progressReporter?.SetActivityName("Gelöschte Einheiten Talvalix > E-Sales");
            progressReporter?.Reset();
            await unitService.UnlinkOrphanedUnits(cancellationToken, progressReporter);
        }
        catch (OperationCanceledException)
        {
            progressReporter?.Reset();

            LogWarningWithMessage("Stammdatenabgleich", "Synchronisierung der Einheiten abgebrochen");
            throw;
        }
        catch (Exception ex)
        {
            LogCriticalErrorWithMessage("Stammdatenabgleich",
                "Synchronisierung der Einheiten fehlgeschlagen. " + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Products have three phases: request from E-Sales, transmit from Talvalix to E-Sales, then
    /// remove abandoned ones. Cancellation is also checked between phases here, unlike in the
    /// two-phase syncs.
    /// </summary>
    private async Task RunProductService(IMaterialRepository materialRepository,
        IProductApiConnector productApiConnector,
        CancellationToken cancellationToken,
        IProgressReporter? progressReporter = null)
    {
        try
        {
            var productService = ServiceResolver
                .ResolveRequired<IProductService>(materialRepository, productApiConnector);

            progressReporter?.SetActivityName("Produkte E-Sales > Talvalix");
            progressReporter?.Reset();
            await productService.RequestAllProducts(cancellationToken, progressReporter);

            cancellationToken.ThrowIfCancellationRequested();
            progressReporter?.SetActivityName("Produkte Talvalix > E-Sales");
            progressReporter?.Reset();
            productService.TransmitAllProducts(cancellationToken, progressReporter);

            cancellationToken.ThrowIfCancellationRequested();
            progressReporter?.SetActivityName("Gelöschte Produkte Talvalix > E-Sales");
            progressReporter?.Reset();
            productService.RemoveAbandonedProducts(cancellationToken, progressReporter);
        }
        catch (OperationCanceledException)
        {
            progressReporter?.Reset();

            LogWarningWithMessage("Stammdatenabgleich", "Synchronisierung der Produkte abgebrochen");
            throw;
        }
        catch (Exception ex)
        {
            LogCriticalErrorWithMessage("Stammdatenabgleich",
                "Synchronisierung der Produkte fehlgeschlagen. " + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Follows the same three-phase order and between-phase cancellation checks as the product
    /// sync, applied to containers.
    /// </summary>
    private async Task RunContainerService(IContainerRepository containerRepository,
        IContainerApiConnector containerApiConnector,
        CancellationToken cancellationToken,
        IProgressReporter? progressReporter = null)
    {
        try
        {
            var containerService = ServiceResolver
                .ResolveRequired<IContainerService>(containerRepository, containerApiConnector);

            progressReporter?.SetActivityName("Behälter E-Sales > Talvalix");
            progressReporter?.Reset();
            await containerService.RequestAllContainers(cancellationToken, progressReporter);

            cancellationToken.ThrowIfCancellationRequested();
            progressReporter?.SetActivityName("Behälter Talvalix > E-Sales");
            progressReporter?.Reset();
            containerService.TransmitAllContainers(cancellationToken, progressReporter);

            cancellationToken.ThrowIfCancellationRequested();
            progressReporter?.SetActivityName("Gelöschte Container Talvalix > E-Sales");
            progressReporter?.Reset();
            containerService.RemoveAbandonedContainers(cancellationToken, progressReporter);
        }
        catch (OperationCanceledException)
        {
            progressReporter?.Reset();

            LogWarningWithMessage("Stammdatenabgleich", "Synchronisierung der Behälter abgebrochen");
            throw;
        }
        catch (Exception ex)
        {
            LogCriticalErrorWithMessage("Stammdatenabgleich",
                "Synchronisierung der Behälter fehlgeschlagen. " + ex.Message);
            throw;
        }
    }
}
