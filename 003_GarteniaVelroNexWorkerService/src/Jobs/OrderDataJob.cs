/*
 * Runs one order data synchronisation between the database and the sales API. It opens a database
 * connection, builds repositories and API connectors, then runs the order steps followed by the
 * weighing receipt steps, checking for cancellation between stages. Each run records its start
 * time and ends in one JobResult stored on LastExecutionInformation: success, interruption on
 * cancellation, or failure on any other exception. Callers receive that result rather than an
 * exception, and the connection is disposed on every exit.
 */
using Gartenia.Util.ProgressReporting;
using System;
using System.Threading;
using System.Threading.Tasks;
using Gartenia.ESales.ApiConnector;
using Gartenia.Util.Servicing;
using Gartenia.VelroNex.Core.Talvalix.Api;
using Gartenia.VelroNex.Core.ESales.Api;
using Gartenia.VelroNex.Core.Service.Api;
using Gartenia.VelroNex.WorkerService.Exceptions;
using Gartenia.VelroNex.WorkerService.Config;

namespace Gartenia.VelroNex.WorkerService.Jobs;

public class OrderDataJob : Job
{
    public OrderDataJob() : base("Auftragsdatenabgleich")
    {
    }

    public override async Task<JobResult> ExecuteNow(CancellationToken cancellationToken, IProgressReporter? progressReporter = null)
    {
        LastExecutionInformation = new JobExecutionInformation(DateTime.UtcNow);
        CurrentState = JobState.Running;
        // Declared before the try so the finally can dispose it when any later stage throws. It
        // stays null if cancellation comes before it is opened.
        System.Data.IDbConnection? dbConnection = null;

        try
        {
            cancellationToken.ThrowIfCancellationRequested();
            dbConnection = CreateOpenDatabaseConnection();

            cancellationToken.ThrowIfCancellationRequested();
            var (orderRepository, orderRequestRepository, weighingReceiptRepository) = GetOrderDataRepositories(dbConnection);

            cancellationToken.ThrowIfCancellationRequested();
            var eSalesApiConnectorProvider = ServiceResolver.ResolveRequired<IGarteniaESalesApiConnectorProvider>();
            // The sales connector is obtained from a provider resolved on each run. A failure here
            // ends the run as a Failure result.
            var eSalesApiConnector = await eSalesApiConnectorProvider.Get();

            cancellationToken.ThrowIfCancellationRequested();
            var (orderApiConnector, configApiConnector, disposalVerificationApiConnector) = GetOrderDataApiConnectors(eSalesApiConnector);


            cancellationToken.ThrowIfCancellationRequested();
            // Orders are synchronised before weighing receipts. If the order steps throw, the
            // receipt steps do not run.
            await RunOrderService(orderRepository, orderRequestRepository, orderApiConnector, configApiConnector, cancellationToken, progressReporter);

            cancellationToken.ThrowIfCancellationRequested();
            RunWeighingReceiptService(weighingReceiptRepository, disposalVerificationApiConnector, cancellationToken, progressReporter);

        }
        catch (OperationCanceledException ex)
        {
            // This catch comes before the general one because OperationCanceledException is also
            // an Exception. The job is left Interrupted rather than Idle.
            CurrentState = JobState.Interrupted;
            // If the exception's own token was cancelled, the fixed text is used. An
            // OperationCanceledException whose token was not cancelled, such as one thrown with no
            // token, keeps its own message.
            var interruptionMessage = ex.CancellationToken.IsCancellationRequested
                ? "Der VelroNex Worker Service wurde angehalten"
                : ex.Message;
            LastExecutionInformation.Result = new JobResult(JobResultType.Interrupt, interruptionMessage);
            return LastExecutionInformation.Result;
        }
        catch (Exception ex)
        {
            // The failure is returned, not rethrown, and the state returns to Idle just as after
            // success.
            CurrentState = JobState.Idle;
            LastExecutionInformation.Result = new JobResult(JobResultType.Failure, ex.Message);
            return LastExecutionInformation.Result;
        }
        finally
        {
            dbConnection?.Dispose();
        }

        CurrentState = JobState.Idle;
        LastExecutionInformation.Result = new JobResult(JobResultType.Success, "");
        return LastExecutionInformation.Result;
    }

    private void RunWeighingReceiptService(IWeighingReceiptRepository weighingReceiptRepository,
                                           IWeighingReceiptApiConnector weighingReceiptApiConnector,
                                           CancellationToken cancellationToken,
                                           IProgressReporter? progressReporter = null)
    {
        try
        {
            // The repository and connector built for this run are passed to the resolver for the
            // service.
            var weighingReceiptService = ServiceResolver.ResolveRequired<IWeighingReceiptService>(
                weighingReceiptRepository, weighingReceiptApiConnector);

            progressReporter?.SetActivityName("Wiegescheine Talvalix > E-Sales");
            progressReporter?.Reset();
            weighingReceiptService.TransmitAllWeighingReceipts(cancellationToken, progressReporter);

            progressReporter?.SetActivityName("Gelöschte Wiegescheine Talvalix > E-Sales");
            progressReporter?.Reset();
            // This step is not handed the token, so a cancellation requested while it runs is not
            // checked here.
            weighingReceiptService.ClearAbandonedWeighingReceipts();
        }
        catch (OperationCanceledException)
        {
            progressReporter?.Reset();
            LogWarningWithMessage("Auftragsdatenabgleich", "Synchronisierung der Wiegescheine abgebrochen");
            // Both catches log and rethrow, leaving the result to ExecuteNow. Cancellation is
            // caught first, so it is logged as a warning rather than a critical error.
            throw;
        }
        catch (Exception ex)
        {
            LogCriticalErrorWithMessage("Auftragsdatenabgleich", $"Synchronisierung der Wiegescheine fehlgeschlagen. {ex.Message}");
            throw;
        }        
    }
    
    private async Task RunOrderService(IOrderRepository orderRepository, IOrderRequestRepository orderRequestRepository, IOrderApiConnector orderApiConnector, IConfigApiConnector configApiConnector,
                                        CancellationToken cancellationToken, IProgressReporter? progressReporter = null)
    {
        try
        {
            var orderService = ServiceResolver.ResolveRequired<IOrderService>(orderRepository, orderRequestRepository,
                                                                              orderApiConnector, configApiConnector);

            progressReporter?.SetActivityName("Externe Aufträge E-Sales > Talvalix");
            progressReporter?.Reset();
            await orderService.RequestAllOrders(cancellationToken, progressReporter);

            progressReporter?.SetActivityName("Aufträge Talvalix > E-Sales");
            progressReporter?.Reset();
            await orderService.TransmitAllOrders(cancellationToken, progressReporter);

            progressReporter?.SetActivityName("Gelöschte externe Aufträge Talvalix > E-Sales");
            progressReporter?.Reset();
            orderService.RemoveAbandonedOrderRequests();

            // RemoveAbandonedOrderRequests is not given the token, so a cancellation requested
            // while it runs is caught here before the last phase.
            cancellationToken.ThrowIfCancellationRequested();

            progressReporter?.SetActivityName("Gelöschte Aufträge Talvalix > E-Sales");
            progressReporter?.Reset();
            orderService.RemoveAbandonedOrders(cancellationToken, progressReporter);
        }
        catch (OperationCanceledException)
        {
            progressReporter?.Reset();
            LogWarningWithMessage("Auftragsdatenabgleich", "Synchronisierung der Aufträge abgebrochen");
            throw;
        }
        catch (Exception ex)
        {
            // The error is logged with its message and rethrown, so ExecuteNow turns it into a
            // Failure result and the weighing receipt steps are skipped.
            LogCriticalErrorWithMessage("Auftragsdatenabgleich", $"Synchronisierung der Aufträge fehlgeschlagen. {ex.Message}");
            throw;
        }
    }

}
