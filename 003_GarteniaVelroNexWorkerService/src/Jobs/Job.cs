/*
 * Gives each synchronization job a shared base. The constructor resolves the configuration reader
 * as required and a log dispatcher as optional, and each derived job implements ExecuteNow. Helper
 * methods open a database connection through the resolved Connector, then build tuples of
 * repositories or eSales API connectors for base, customer and order data from that connection or
 * API connector. Every helper catches a failure, logs it at critical level under a concern name,
 * and rethrows the original exception, so the calling job still sees it.
 */
using System.Data;
using Gartenia.VelroNex.Core.Config.Api;
using Gartenia.VelroNex.Core.Talvalix.Api;
using Gartenia.VelroNex.Core.Talvalix.Database.Odbc;
using Gartenia.ESales.ApiConnector;
using Gartenia.Util.ProgressReporting;
using Gartenia.VelroNex.Core.ESales.Api;
using Gartenia.VelroNex.Protocol.Messages.Jobs;
using Gartenia.Util.Events;
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;

namespace Gartenia.VelroNex.WorkerService.Jobs;

public abstract class Job
{
    public string JobIdentifier { get; protected set; }

    public JobState CurrentState { get; protected set; }
    /// <summary>
    /// The internal setter lets other code in the assembly record a run; nothing in this class
    /// assigns it, so it stays null until then.
    /// </summary>
    public JobExecutionInformation LastExecutionInformation { get; internal set; }

    /// <summary>
    /// Null when no dispatcher is registered; the logging helpers then build the event but send it
    /// nowhere.
    /// </summary>
    protected readonly IEventDispatcher<LogEvent>? logEventDispatcher;

    protected readonly IConfigGetter configReader;



    protected Job(string jobIdentifier)
    {
        JobIdentifier = jobIdentifier;
        logEventDispatcher = ServiceResolver.ResolveOptional<IEventDispatcher<LogEvent>>();
        // Resolved as required, unlike the optional dispatcher above; CreateOpenDatabaseConnection
        // hands it to the Connector it resolves.
        configReader = ServiceResolver.ResolveRequired<IConfigGetter>();
    }



    /// <summary>
    /// Each concrete job implements this; the token lets a job stop early, and the progress
    /// reporter defaults to null, so implementations must handle its absence.
    /// </summary>
    public abstract Task<JobResult> ExecuteNow(CancellationToken cancellationToken, IProgressReporter? progressReporter = null);

    /// <summary>
    /// Returns the connection already opened and does not close it, so the caller owns it and must
    /// dispose it. The "(1)" in the logged message marks a failure here, while the repository and
    /// connector helpers log "(2)".
    /// </summary>
    protected IDbConnection CreateOpenDatabaseConnection()
    {
        try
        {
            var connector = ServiceResolver.ResolveRequired<Connector>(configReader);
            var connection = connector.Connection();
            connection.Open();
            return connection;
        }
        catch (Exception ex)
        {
            LogCriticalErrorWithMessage("Jobausführung", "Verbindung zur Datenbank fehlgeschlagen (1). " + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Resolves one database adapter per catalog model bound to the given connection, then hands
    /// each adapter and that same connection to its repository, so all four repositories share one
    /// connection. The tuple is ordered order type, unit, material (backed by the Product adapter),
    /// container.
    /// </summary>
    protected (IOrderTypeRepository, IUnitRepository, IMaterialRepository, IContainerRepository) GetBaseDataRepositories(IDbConnection dbConnection)
    {
        try
        {
            var adapterOrderType = ServiceResolver.ResolveRequired<IDatabaseAdapter<IDbCommand, Gartenia.ESales.ApiConnector.Models.Catalog.OrderType>>(dbConnection);
            var adapterUnit = ServiceResolver.ResolveRequired<IDatabaseAdapter<IDbCommand, Gartenia.ESales.ApiConnector.Models.Catalog.Unit>>(dbConnection);
            var adapterProduct = ServiceResolver.ResolveRequired<IDatabaseAdapter<IDbCommand, Gartenia.ESales.ApiConnector.Models.Catalog.Product>>(dbConnection);
            var adapterContainer = ServiceResolver.ResolveRequired<IDatabaseAdapter<IDbCommand, Gartenia.ESales.ApiConnector.Models.Catalog.Container>>(dbConnection);

            return (ServiceResolver.ResolveRequired<IOrderTypeRepository>(dbConnection, adapterOrderType),
                ServiceResolver.ResolveRequired<IUnitRepository>(dbConnection, adapterUnit),
                ServiceResolver.ResolveRequired<IMaterialRepository>(dbConnection, adapterProduct),
                ServiceResolver.ResolveRequired<IContainerRepository>(dbConnection, adapterContainer));
        }
        catch (Exception ex)
        {
            LogCriticalErrorWithMessage("Stammdatenabgleich", "Verbindung zur Datenbank fehlgeschlagen (2). " + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Same pattern for customer data; the container adapter here uses the Resource.Container
    /// model, not the catalog Container used by GetBaseDataRepositories.
    /// </summary>
    protected (ICustomerRepository, IDeliveryAddressRepository, IAddressContainerRepository) GetCustomerDataRepositories(IDbConnection dbConnection)
    {
        try
        {
            var adapterCustomer = ServiceResolver.ResolveRequired<IDatabaseAdapter<IDbCommand, Gartenia.ESales.ApiConnector.Models.Customer.Customer>>(dbConnection);
            var adapterDeliveryAddress = ServiceResolver.ResolveRequired<IDatabaseAdapter<IDbCommand, Gartenia.ESales.ApiConnector.Models.Address.DeliveryAddress>>(dbConnection);
            var adapterContainer = ServiceResolver.ResolveRequired<IDatabaseAdapter<IDbCommand, Gartenia.ESales.ApiConnector.Models.Resource.Container>>(dbConnection);

            return (ServiceResolver.ResolveRequired<ICustomerRepository>(dbConnection, adapterCustomer),
                ServiceResolver.ResolveRequired<IDeliveryAddressRepository>(dbConnection, adapterDeliveryAddress),
                ServiceResolver.ResolveRequired<IAddressContainerRepository>(dbConnection, adapterContainer));
        }
        catch (Exception ex)
        {
            LogCriticalErrorWithMessage("Kundendatenabgleich", "Verbindung zur Datenbank fehlgeschlagen (2). " + ex.Message);
            throw;
        }
    }

    protected (IOrderRepository, IOrderRequestRepository, IWeighingReceiptRepository) GetOrderDataRepositories(IDbConnection dbConnection)
    {
        try
        {
            var adapterOrder = ServiceResolver.ResolveRequired<IDatabaseAdapter<IDbCommand, Gartenia.ESales.ApiConnector.Models.Order.Order>>(dbConnection);
            var adapterWeighingReceipt = ServiceResolver.ResolveRequired<IDatabaseAdapter<IDbCommand, Gartenia.ESales.ApiConnector.Models.DisposalVerification.WeighingReceipt>>(dbConnection);

            // The order and order-request repositories are both built on the single Order adapter
            // resolved above.
            return (ServiceResolver.ResolveRequired<IOrderRepository>(dbConnection, adapterOrder),
                ServiceResolver.ResolveRequired<IOrderRequestRepository>(dbConnection, adapterOrder),
                ServiceResolver.ResolveRequired<IWeighingReceiptRepository>(dbConnection, adapterWeighingReceipt));
        }
        catch (Exception ex)
        {
            LogCriticalErrorWithMessage("Auftragsdatenabgleich", "Verbindung zu Datenbank fehlgeschlagen (2). " + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// API connectors are resolved from the given eSales connector instead of a database
    /// connection; a failure is logged as an API failure with the "(2)" marker and rethrown.
    /// </summary>
    protected (IOrderTypeApiConnector, IUnitApiConnector, IProductApiConnector, IContainerApiConnector) GetBaseDataApiConnectors(GarteniaESalesApiConnector eSalesApiConnector)
    {
        try
        {
            return (ServiceResolver.ResolveRequired<IOrderTypeApiConnector>(eSalesApiConnector),
                ServiceResolver.ResolveRequired<IUnitApiConnector>(eSalesApiConnector),
                ServiceResolver.ResolveRequired<IProductApiConnector>(eSalesApiConnector),
                ServiceResolver.ResolveRequired<IContainerApiConnector>(eSalesApiConnector));
        }
        catch (Exception ex)
        {
            LogCriticalErrorWithMessage("Stammdatenabgleich", "Verbindung zur API fehlgeschlagen (2). " + ex.Message);
            throw;
        }
    }

    protected (ICustomerApiConnector, IAddressApiConnector<Gartenia.ESales.ApiConnector.Models.Address.DeliveryAddress>, IResourceApiConnector<Gartenia.ESales.ApiConnector.Models.Resource.Container>) GetCustomerDataApiConnectors(GarteniaESalesApiConnector eSalesApiConnector)
    {
        try
        {
            return (ServiceResolver.ResolveRequired<ICustomerApiConnector>(eSalesApiConnector),
                ServiceResolver.ResolveRequired<IAddressApiConnector<Gartenia.ESales.ApiConnector.Models.Address.DeliveryAddress>>(eSalesApiConnector),
                ServiceResolver.ResolveRequired<IResourceApiConnector<Gartenia.ESales.ApiConnector.Models.Resource.Container>>(eSalesApiConnector));
        }
        catch (Exception ex)
        {
            LogCriticalErrorWithMessage("Kundendatenabgleich", "Verbindung zu API fehlgeschlagen (2). " + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Bundles the config API connector with the order and weighing-receipt connectors, in that
    /// tuple order after the order connector.
    /// </summary>
    protected (IOrderApiConnector, IConfigApiConnector, IWeighingReceiptApiConnector) GetOrderDataApiConnectors(GarteniaESalesApiConnector eSalesApiConnector)
    {
        try
        {
            return (ServiceResolver.ResolveRequired<IOrderApiConnector>(eSalesApiConnector),
                ServiceResolver.ResolveRequired<IConfigApiConnector>(eSalesApiConnector),
                ServiceResolver.ResolveRequired<IWeighingReceiptApiConnector>(eSalesApiConnector));
        }
        catch (Exception ex)
        {
            LogCriticalErrorWithMessage("Auftragsdatenabgleich", "Verbindung zur API fehlgeschlagen (2). " + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// GetType() makes the log source the concrete job class, not Job; the event is raised even
    /// when no dispatcher exists but is only signalled when one was resolved.
    /// </summary>
    protected void LogWarningWithMessage(string concern, string message)
    {
        var logEvent = Log.From(GetType()).Concerning(concern).As(LogLevel.Warning).Stating(message).Raise();
        logEventDispatcher?.Signal(logEvent);
    }

    /// <summary>
    /// Same as LogWarningWithMessage at critical level; every helper above calls it before
    /// rethrowing.
    /// </summary>
    protected void LogCriticalErrorWithMessage(string concern, string message)
    {
        var logEvent = Log.From(GetType()).Concerning(concern).As(LogLevel.Critical).Stating(message).Raise();
        logEventDispatcher?.Signal(logEvent);
    }
}
