/*
 * Runs the customer-data synchronisation as a single job, with the same structure as the base-data
 * job. It opens a database connection, builds customer, delivery-address and address-container
 * repositories, and obtains the E-Sales connector with its customer, delivery-address and resource
 * sub-connectors. It then syncs customers, delivery addresses and containers at delivery
 * addresses, in that order. Each Run method logs under "Kundendatenabgleich" and rethrows, leaving
 * ExecuteNow to set state and result and to dispose the connection. The delivery-address
 * repository is used by two steps.
 */
using System.Data;
using Gartenia.VelroNex.Core.Talvalix.Api;
using Gartenia.VelroNex.Core.ESales.Api;
using Gartenia.VelroNex.Core.Service.Api;
using Gartenia.ESales.ApiConnector.Models.Address;
using Gartenia.ESales.ApiConnector.Models.Resource;
using Gartenia.Util.ProgressReporting;
using Gartenia.Util.Servicing;

namespace Gartenia.VelroNex.WorkerService.Jobs;

public class CustomerDataJob : Job
{
    public CustomerDataJob() : base("Kundendatenabgleich")
    {

    }
    /// <summary>
    /// Returns Interrupt when cancelled, Failure on any other exception and Success otherwise. The
    /// result is stored on LastExecutionInformation, whose start time is set before anything else
    /// runs.
    /// </summary>
    public override async Task<JobResult> ExecuteNow(CancellationToken cancellationToken,
        IProgressReporter? progressReporter = null)
    {
        LastExecutionInformation = new JobExecutionInformation(DateTime.UtcNow, null);

        CurrentState = JobState.Running;

        // Kept outside the try so finally can dispose it. It remains null when an early
        // cancellation or error occurs before the connection is opened.
        IDbConnection? dbConnection = null;
        try
        {
            // Cancellation is checked between steps. The exception thrown here carries this token,
            // which selects the stop message in the catch below.
            cancellationToken.ThrowIfCancellationRequested();
            dbConnection = CreateOpenDatabaseConnection();

            cancellationToken.ThrowIfCancellationRequested();
            (var customerRepository, var deliveryAddressRepository, var addressContainerRepository) = GetCustomerDataRepositories(dbConnection);

            cancellationToken.ThrowIfCancellationRequested();
            var garteniaEsalesApiConnectorProvider = ServiceResolver.ResolveRequired<IGarteniaESalesApiConnectorProvider>();
            var garteniaEsalesApiConnector = await garteniaEsalesApiConnectorProvider.Get();

            cancellationToken.ThrowIfCancellationRequested();
            (var customerApiConnector, var deliveryAddressApiConnector, var resourceApiConnector) = GetCustomerDataApiConnectors(garteniaEsalesApiConnector);

            cancellationToken.ThrowIfCancellationRequested();

            // Customers are synced before delivery addresses, and delivery addresses before the
            // containers at them. A rethrown failure in any step skips the later ones.
            await RunCustomerService(customerRepository, customerApiConnector, cancellationToken, progressReporter);

            cancellationToken.ThrowIfCancellationRequested();
            await RunDeliveryAddressService(deliveryAddressRepository, deliveryAddressApiConnector, cancellationToken, progressReporter);

            cancellationToken.ThrowIfCancellationRequested();
            // This step is synchronous. It takes the same delivery-address repository as the
            // previous step, together with the address-container repository.
            RunResourceContainerService(deliveryAddressRepository, addressContainerRepository, resourceApiConnector, cancellationToken, progressReporter);
        }
        catch (OperationCanceledException ex)
        {
            CurrentState = JobState.Interrupted;
            // The fixed stop message is used only when the cancelled token was signalled. Any
            // other cancellation reports its own message.
            var message = ex.CancellationToken.IsCancellationRequested
                ? "Der VelroNex Worker Service wurde angehalten"
                : ex.Message;
            LastExecutionInformation.Result = new JobResult(JobResultType.Interrupt, message);
            return LastExecutionInformation.Result;
        }
        catch (Exception ex)
        {
            // Failures leave the job Idle, with the exception text as the result message.
            CurrentState = JobState.Idle;
            LastExecutionInformation.Result = new JobResult(JobResultType.Failure, ex.Message);
            return LastExecutionInformation.Result;
        }
        finally
        {
            // Also runs on success, before the Success result is built.
            dbConnection?.Dispose();
        }

        CurrentState = JobState.Idle;
        LastExecutionInformation.Result = new JobResult(JobResultType.Success, "");
        return LastExecutionInformation.Result;
    }

    /// <summary>
    /// Three phases in order: customers from E-Sales to Talvalix, customers from Talvalix to
    /// E-Sales, then unlinking customers deleted in Talvalix. Each phase sets its label and resets
    /// the reporter first.
    /// </summary>
    private async Task RunCustomerService(ICustomerRepository customerRepository, ICustomerApiConnector customerApiConnector, CancellationToken cancellationToken, IProgressReporter? progressReporter = null)
    {
        try
        {
            var customerService = ServiceResolver
                .ResolveRequired<ICustomerService>(customerRepository, customerApiConnector);

            progressReporter?.SetActivityName("Kunden E-Sales > Talvalix");
            progressReporter?.Reset();
            await customerService.RequestAllCustomers(cancellationToken, progressReporter);

            progressReporter?.SetActivityName("Kunden Talvalix > E-Sales");
            progressReporter?.Reset();
            customerService.TransmitAllCustomers(cancellationToken, progressReporter);

            progressReporter?.SetActivityName("Gelöschte Kunden Talvalix > E-Sales");
            progressReporter?.Reset();
            await customerService.UnlinkOrphanedCustomers(cancellationToken, progressReporter);
        }
        catch (OperationCanceledException)
        {
            // Resetting clears the aborted phase's progress. Rethrowing lets ExecuteNow record
            // Interrupted.
            progressReporter?.Reset();

            LogWarningWithMessage("Kundendatenabgleich", "Synchronisierung der Kunden abgebrochen");
            throw;
        }
        catch (Exception ex)
        {
            // Logged as critical with the exception text, then rethrown so ExecuteNow returns
            // Failure.
            LogCriticalErrorWithMessage("Kundendatenabgleich", "Synchronisierung der Kunden fehlgeschlagen. " + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Delivery addresses go through three phases, with cancellation checked between them: request
    /// from E-Sales, transmit from Talvalix, then remove abandoned addresses.
    /// </summary>
    private async Task RunDeliveryAddressService(IDeliveryAddressRepository deliveryAddressRepository, IAddressApiConnector<DeliveryAddress> deliveryAddressApiConnector, CancellationToken cancellationToken, IProgressReporter? progressReporter = null)
    {
        try
        {
            var deliveryAddressService = ServiceResolver
                .ResolveRequired<IDeliveryAddressService>(deliveryAddressRepository, deliveryAddressApiConnector);

            progressReporter?.SetActivityName("Lieferorte E-Sales > Talvalix");
            progressReporter?.Reset();
            await deliveryAddressService.RequestAllAddresses(cancellationToken, progressReporter);

            cancellationToken.ThrowIfCancellationRequested();
            progressReporter?.SetActivityName("Lieferorte Talvalix > E-Sales");
            progressReporter?.Reset();
            deliveryAddressService.TransmitAllAddresses(cancellationToken, progressReporter);

            cancellationToken.ThrowIfCancellationRequested();
            progressReporter?.SetActivityName("Gelöschte Lieferorte Talvalix > E-Sales");
            progressReporter?.Reset();
            deliveryAddressService.RemoveAbandonedAddresses(cancellationToken, progressReporter);
        }
        catch (OperationCanceledException)
        {
            progressReporter?.Reset();

            LogWarningWithMessage("Kundendatenabgleich", "Synchronisierung der Lieferorte abgebrochen");
            throw;
        }
        catch (Exception ex)
        {
            LogCriticalErrorWithMessage("Kundendatenabgleich",
                "Synchronisierung der Lieferorte fehlgeschlagen. " + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Resolves the resource-container service from both repositories and the resource connector.
    /// It transmits containers at delivery addresses from Talvalix to E-Sales, then clears
    /// abandoned ones. The clearing step runs under the same activity label, with no further reset.
    /// </summary>
    private void RunResourceContainerService(IDeliveryAddressRepository deliveryAddressRepository, IAddressContainerRepository addressContainerRepository, IResourceApiConnector<Container> resourceApiConnector, CancellationToken cancellationToken, IProgressReporter? progressReporter = null)
    {
        try
        {
            var resourceService = ServiceResolver
                .ResolveRequired<IResourceContainerService>(deliveryAddressRepository, addressContainerRepository, resourceApiConnector);

            progressReporter?.SetActivityName("Behälter am Lieferort Talvalix > E-Sales");
            progressReporter?.Reset();
            resourceService.TransmitAllResourceContainer(cancellationToken, progressReporter);

            resourceService.ClearAbandonedResourceContainer(cancellationToken, progressReporter);
        }
        catch (OperationCanceledException)
        {
            progressReporter?.Reset();

            LogWarningWithMessage("Kundendatenabgleich", "Synchronisierung der Behälter am Lieferort abgebrochen");
            throw;
        }
        catch (Exception ex)
        {
            LogCriticalErrorWithMessage("Kundendatenabgleich",
                "Synchronisierung der Behälter am Lieferort fehlgeschlagen. " + ex.Message);
            throw;
        }
    }
}
