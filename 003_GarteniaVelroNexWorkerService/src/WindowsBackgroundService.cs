/*
 * A Windows hosted background service that sets up a static service registry, reloads each job's
 * last execution state from disk, and then runs a client connector alongside a recurring job loop.
 * The constructor subscribes to the job executer's events, registers all services in a fixed
 * order, restores saved job state and attaches log handlers, blocking until that is done.
 * ExecuteAsync starts the connector and the job loop together and completes once both tasks
 * finish. Around each cycle and job, the handlers reload config, re-register the ESales log
 * senders, set the "Job-Run-ID" and "JobIdentifier" log contexts, and write each job's execution
 * information back to its file.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Gartenia.VelroNex.Core.Talvalix;
using Gartenia.VelroNex.Core.Talvalix.Api;
using Gartenia.VelroNex.Core.Talvalix.Database.Odbc;
using Gartenia.VelroNex.Core.Config.Api;
using Gartenia.VelroNex.Core.ESales;
using Gartenia.VelroNex.Core.ESales.Api;
using Gartenia.VelroNex.Core.Service;
using Gartenia.VelroNex.Core.Service.Api;
using Gartenia.VelroNex.WorkerService.ConnectionHandling;
using Gartenia.VelroNex.WorkerService.Config;
using Gartenia.VelroNex.WorkerService.Config.Api;
using Gartenia.VelroNex.WorkerService.Jobs;
using Gartenia.VelroNex.WorkerService.Logging;
using Gartenia.VelroNex.WorkerService.Logging.Api;
using Gartenia.VelroNex.WorkerService.Reporting;
using Gartenia.VelroNex.WorkerService.Reporting.Api;
using Gartenia.ESales.ApiConnector.Models.Address;
using Gartenia.ESales.ApiConnector.Models.Catalog;
using Gartenia.ESales.ApiConnector.Models.Customer;
using Gartenia.ESales.ApiConnector.Models.DisposalVerification;
using Gartenia.ESales.ApiConnector.Models.Order;
using Gartenia.ESales.ApiConnector.Models.Resource;
using Gartenia.Util;
using Gartenia.Util.Events;
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;
using Gartenia.Util.Tasks;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using CatalogContainer = Gartenia.ESales.ApiConnector.Models.Catalog.Container;
using ResourceContainer = Gartenia.ESales.ApiConnector.Models.Resource.Container;
using OrderType = Gartenia.ESales.ApiConnector.Models.Catalog.OrderType;
using DeliveryAddress = Gartenia.ESales.ApiConnector.Models.Address.DeliveryAddress;

namespace Gartenia.VelroNex.WorkerService;

/// <summary>
/// The constructor's registrations must all be in place before ExecuteAsync runs, because every
/// later step resolves its services from ServiceResolver rather than taking them as dependencies.
/// </summary>
[ExcludeFromCodeCoverage]
public sealed class WindowsBackgroundService : BackgroundService
{
    /// <summary>
    /// Supplied by the host; its listening task runs alongside the job loop, and its clients are
    /// disconnected when the stopping token is signaled.
    /// </summary>
    private readonly ClientConnector clientConnector;
    /// <summary>
    /// Created here rather than resolved, then registered as an instance by RegisterJobExecuter, so
    /// anything resolving JobExecuter gets this same object with these handlers attached.
    /// </summary>
    private readonly JobExecuter     jobExecuter;

    public WindowsBackgroundService(ClientConnector clientConnector)
    {
        this.clientConnector = clientConnector;

        jobExecuter = new JobExecuter();
        // The executer raises these events around each cycle and each of the three jobs; the
        // handlers below set and clear log context and persist job state.
        jobExecuter.BeforeJobCycle          += BeforeJobCycle;
        jobExecuter.OnJobCycleStart         += OnJobCycleExecutionStart;
        jobExecuter.BeforeBaseDataJob       += BeforeBaseDataJobExecution;
        jobExecuter.BeforeCustomerDataJob   += BeforeCustomerDataJobExecution;
        jobExecuter.BeforeOrderDataJob      += BeforeOrderDataJobExecution;
        jobExecuter.AfterBaseDataJob        += AfterBaseDataJobExecuted;
        jobExecuter.AfterCustomerDataJob    += AfterCustomerDataJobExecuted;
        jobExecuter.AfterOrderDataJob       += AfterOrderDataJobExecuted;
        jobExecuter.OnJobCycleEnd           += OnJobCycleExecutionEnd;

        // Order matters: RestoreLastJobExecutionInformation resolves the job instances and
        // AttachLogHandlers resolves the collector and dispatcher, none of which are registered
        // until RegisterServices has run.
        RegisterServices();
        RestoreLastJobExecutionInformation();
        // Wait blocks the constructor until the handlers are attached and any ESales registration
        // has finished; an exception thrown inside surfaces here wrapped in an AggregateException.
        Task.Run(AttachLogHandlers).Wait();
    }

    protected override Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // The callback runs when the host begins stopping; if the token is already canceled, the
        // callback runs immediately during this call.
        stoppingToken.Register(OnCancellationTokenSignaled);

        // Throws if the assembly does not hold exactly one resource whose name contains
        // "git.hash", or if its content is shorter than ten characters.
        LogVersionAndCommitHash();

        var appConfig = ServiceResolver.ResolveRequired<IAppliedConfig>();
        // Sent at startup without the ConfigIsComplete check that guards the same ping in
        // BeforeJobCycleAsync.
        HealthPingSender.SendHealthAndVersionPing(appConfig);

        // Both tasks are started before returning; the WhenAll below completes only after the
        // connector and the job loop have both ended.
        var clientConnectorTask = clientConnector.StartListeningAsync(stoppingToken);
        LogAs(LogLevel.Info, "Client connector started listening");

        var idleTimeBetweenJobRuns = TimeSpan.FromMinutes(10);

        var jobsTask = jobExecuter.ExecuteJobLoop(idleTimeBetweenJobRuns, stoppingToken);
        LogAs(LogLevel.Info, "Job scheduler started running");

        return Task.WhenAll(clientConnectorTask, jobsTask);
    }

    // Notes about sending log events to ESales
    // - At each interval of the job loop, registrations of logging API endpoint and 'bad log' error report endpoint
    //   are executed idempotently to verify that any config changes are respected.

    private void BeforeJobCycle()
    {
        // The executer's events take void handlers, so this blocks the job loop until the config
        // reload and re-registration have completed.
        Task.Run(BeforeJobCycleAsync).Wait();
    }

    private void OnJobCycleExecutionStart()
    {
        // A fresh GUID tags every log event of this cycle; the job report below gets a separate
        // new GUID, so the two identifiers differ.
        Log.SetGlobalContext("Job-Run-ID", Guid.NewGuid().ToString());
        LogSelectedConfigValues();

        var jobReporter = ServiceResolver.ResolveRequired<IJobReportSender>();
        jobReporter.StartReportingForJobCycleWithId(Guid.NewGuid().ToString());
    }

    private void OnJobCycleExecutionEnd()
    {
        // Pairs with the SetGlobalContext call at cycle start so that events logged between cycles
        // carry no run ID.
        Log.UnsetGlobalContext("Job-Run-ID");

        var jobReporter = ServiceResolver.ResolveRequired<IJobReportSender>();
        jobReporter.FinishReport();
    }

    private async Task BeforeJobCycleAsync()
    {
        // Reloading before the completeness check lets config written since the last cycle take
        // effect; while the config is incomplete, the ping, the sender registrations and the
        // service config reload are all skipped.
        UpdateApplicationConfig();
        if (ConfigIsComplete())
        {
            var appConfig = ServiceResolver.ResolveRequired<IAppliedConfig>();
            HealthPingSender.SendHealthAndVersionPing(appConfig);
            await LogEventESalesApiSender.RegisterLoggingApiConnector();
            await LogEventErrorReporter.RegisterErrorReportSender();
            // The service execution config is reloaded only once the app config is complete,
            // matching LoadCurrentServiceSettings at startup.
            UpdateServiceExecutionConfig();
        }
    }

    private void BeforeBaseDataJobExecution()
    {
        var baseDataJob = ServiceResolver.ResolveRequired<BaseDataJob>();
        // Each job's identifier tags its log events; AfterJobExecuted removes it again once the
        // job's state has been saved.
        Log.SetGlobalContext("JobIdentifier", baseDataJob.JobIdentifier);
    }

    private void BeforeCustomerDataJobExecution()
    {
        var customerDataJob = ServiceResolver.ResolveRequired<CustomerDataJob>();
        Log.SetGlobalContext("JobIdentifier", customerDataJob.JobIdentifier);
    }

    private void BeforeOrderDataJobExecution()
    {
        var orderDataJob = ServiceResolver.ResolveRequired<OrderDataJob>();
        Log.SetGlobalContext("JobIdentifier", orderDataJob.JobIdentifier);
    }
    
    private void AfterBaseDataJobExecuted()
    {
        // Resolves the same registered instance whose state was restored at startup and updated by
        // the run.
        var baseDataJob = ServiceResolver.ResolveRequired<BaseDataJob>();
        AfterJobExecuted(baseDataJob);
    }

    private void AfterCustomerDataJobExecuted()
    {
        var customerDataJob = ServiceResolver.ResolveRequired<CustomerDataJob>();
        AfterJobExecuted(customerDataJob);
    }

    private void AfterOrderDataJobExecuted()
    {
        var orderDataJob = ServiceResolver.ResolveRequired<OrderDataJob>();
        AfterJobExecuted(orderDataJob);
    }

    private static void AfterJobExecuted(Job job)
    {
        // The file is overwritten after every run and read back by
        // RestoreLastJobExecutionInformation on the next start, so the job state survives a
        // service restart.
        var serializedLastExecutionInfo = JsonConvert.SerializeObject(job.LastExecutionInformation, Formatting.Indented);
        var lastInfoFilePath = LastJobRunInfoFile.LastRunInfoFilePathForJob(job);
        File.WriteAllText(lastInfoFilePath, serializedLastExecutionInfo);
        Log.UnsetGlobalContext("JobIdentifier");
    }

    private void OnCancellationTokenSignaled()
    {
        // Clients are disconnected before the cancellation is logged.
        clientConnector.DisconnectAllClients();
        LogAs(LogLevel.Info, "Cancellation token has been signaled");
    }

    private void LogVersionAndCommitHash()
    {
        var assembly = Assembly.GetExecutingAssembly();
        var version = GetAssemblyVersion(assembly).ToString();
        var hash = ExtractGitCommitHash(assembly).Substring(0, 10);
        LogAs(LogLevel.Info, $"Service version {version}+{hash}");
    }

    private void LogSelectedConfigValues()
    {
        // The dispatcher is optional here; when none is registered, the event is built but not
        // signaled.
        var logEventDispatcher     = ServiceResolver.ResolveOptional<IEventDispatcher<LogEvent>>();
        var configLookup           = ServiceResolver.ResolveRequired<IConfigLoader>();
        // Reads the database connection settings only to include them in the start-of-transmission
        // log event.
        var dataSource             = configLookup.GetConfigValue<string>("DbDataSourceName");
        var databaseName           = configLookup.GetConfigValue<string>("DbDatabaseName");
        var databasePrincipalName  = configLookup.GetConfigValue<string>("DbPrincipalName");
        var logEvent = Log.From(this.GetType())
            .As(LogLevel.Info)
            .Concerning(nameof(WindowsBackgroundService))
            .Stating("Starting new data transmission")
            .With("DataSource", dataSource)
            .With("Database", databaseName)
            .With("Principal", databasePrincipalName)
            .Raise();
        logEventDispatcher?.Signal(logEvent);
    }

    private static void UpdateApplicationConfig()
    {
        var currentServiceConfig = ServiceResolver.ResolveRequired<IAppliedConfig>();
        currentServiceConfig.Load();
    }

    private static void UpdateServiceExecutionConfig()
    {
        var currentServiceConfig = ServiceResolver.ResolveRequired<IServiceConfig>();
        currentServiceConfig.Load();
    }

    private void LogAs(LogLevel level, string message)
    {
        // This pattern is shared by every LogAs message: build an Info-or-other event from this
        // type and signal it only if a dispatcher resolves.
        var logEventDispatcher = ServiceResolver.ResolveOptional<IEventDispatcher<LogEvent>>();
        var logEvent = Log.From(this.GetType())
            .As(level)
            .Concerning(nameof(WindowsBackgroundService))
            .Stating(message)
            .Raise();
        logEventDispatcher?.Signal(logEvent);
    }

    private static Version GetAssemblyVersion(Assembly assembly)
    {
        return assembly.GetName()?.Version ?? new Version(0, 0, 0, 0);
    }

    private static string ExtractGitCommitHash(Assembly assembly)
    {
        // Single throws when no resource name, or more than one, contains "git.hash"; Contains
        // compares case-sensitively.
        var resourceName = assembly.GetManifestResourceNames()
            .Where(name => name.Contains("git.hash"))
            .Single();
        using var resourceStream = assembly.GetManifestResourceStream(resourceName);
        using var reader = new StreamReader(resourceStream);
        // Returns the whole resource text; only its first ten characters are used by
        // LogVersionAndCommitHash.
        return reader.ReadToEnd();
    }

    private static bool ConfigIsComplete()
    {
        var appConfig = ServiceResolver.ResolveRequired<IAppliedConfig>();
        return appConfig.IsComplete();
    }

    private void RegisterServices()
    {
        // Configuration comes first because RegisterApiServices calls LoadCurrentServiceSettings,
        // which resolves IAppliedConfig through ConfigIsComplete.
        RegisterConfigurationProviders();
        RegisterEventDispatchers();
        
        RegisterLogProcessors();
        
        RegisterDatabaseServices();
        RegisterApiServices();
        RegisterServiceServices();
        
        RegisterJobs();
        RegisterJobExecuter();
    }

    private static void RegisterConfigurationProviders()
    {
        var pathToAppSettingsFile = ConfigFileHelper.GetAppSettingsFilePath();

        // One AppliedAppConfig object backs three interfaces, so a Load through IAppliedConfig
        // changes what IConfigLoader and IConfigGetter return; the pending config is a separate
        // object used for saving.
        var eagerLoadAppConfig     = new AppliedAppConfig(pathToAppSettingsFile, ConfigLoadingStrategy.Eager);
        var eagerLoadPendingConfig = new PendingAppConfig(pathToAppSettingsFile, ConfigLoadingStrategy.Eager);
        ServiceResolver.RegisterInstance<IConfigLoader>(eagerLoadAppConfig);
        ServiceResolver.RegisterInstance<IConfigGetter>(eagerLoadAppConfig);
        ServiceResolver.RegisterInstance<IAppliedConfig>(eagerLoadAppConfig);
        ServiceResolver.RegisterInstance<IConfigSaver>(eagerLoadPendingConfig);
        ServiceResolver.RegisterInstance<IPendingConfig>(eagerLoadPendingConfig);
    }

    private static void RegisterEventDispatchers()
    {
        // A single dispatcher is shared by LogAs, LogSelectedConfigValues and the handlers
        // attached in AttachLogHandlers.
        ServiceResolver.RegisterSingleton<IEventDispatcher<LogEvent>, EventDispatcher<LogEvent>>();
    }

    private static void RegisterLogProcessors()
    {
        // The collector is a singleton, so the instance attached as a dispatcher handler is the
        // one every later resolution gets; the six-hour span is passed as a constructor argument.
        ServiceResolver.RegisterSingleton<ILogEventCollector, LogEventCollector>(TimeSpan.FromHours(6));
    }

    private static void RegisterDatabaseServices()
    {
        // Transient, so each resolution gets a new Connector.
        ServiceResolver.RegisterTransient<Connector, Connector>();

        RegisterDatabaseAdapters();
        RegisterDatabaseRepositories();
    }

    private static void RegisterDatabaseAdapters()
    {
        // Each adapter maps database commands to one model type; note that Product is served by
        // MaterialDatabaseAdapter and the resource Container by AddressContainerDatabaseAdapter.
        ServiceResolver.RegisterTransient<IDatabaseAdapter<IDbCommand, OrderType>, OrderTypeDatabaseAdapter>();
        ServiceResolver.RegisterTransient<IDatabaseAdapter<IDbCommand, Unit>, UnitDatabaseAdapter>();
        ServiceResolver.RegisterTransient<IDatabaseAdapter<IDbCommand, Product>, MaterialDatabaseAdapter>();
        ServiceResolver.RegisterTransient<IDatabaseAdapter<IDbCommand, CatalogContainer>, ContainerDatabaseAdapter>();
        ServiceResolver.RegisterTransient<IDatabaseAdapter<IDbCommand, Customer>, CustomerDatabaseAdapter>();
        ServiceResolver.RegisterTransient<IDatabaseAdapter<IDbCommand, DeliveryAddress>, DeliveryAddressDatabaseAdapter>();
        ServiceResolver.RegisterTransient<IDatabaseAdapter<IDbCommand, ResourceContainer>, AddressContainerDatabaseAdapter>();
        ServiceResolver.RegisterTransient<IDatabaseAdapter<IDbCommand, Order>, OrderDatabaseAdapter>();
        ServiceResolver.RegisterTransient<IDatabaseAdapter<IDbCommand, WeighingReceipt>, WeighingReceiptDatabaseAdapter>();
    }

    private static void RegisterDatabaseRepositories()
    {
        ServiceResolver.RegisterTransient<IOrderTypeRepository, OrderTypeRepository>();
        ServiceResolver.RegisterTransient<IUnitRepository, UnitRepository>();
        ServiceResolver.RegisterTransient<IMaterialRepository, MaterialRepository>();
        ServiceResolver.RegisterTransient<IContainerRepository, ContainerRepository>();
        ServiceResolver.RegisterTransient<ICustomerRepository, CustomerRepository>();
        ServiceResolver.RegisterTransient<IDeliveryAddressRepository, DeliveryAddressRepository>();
        ServiceResolver.RegisterTransient<IAddressContainerRepository, AddressContainerRepository>();
        ServiceResolver.RegisterTransient<IOrderRepository, OrderRepository>();
        ServiceResolver.RegisterTransient<IOrderRequestRepository, OrderRequestRepository>();
        ServiceResolver.RegisterTransient<IWeighingReceiptRepository, WeighingReceiptRepository>();
    }

    private static void RegisterApiServices()
    {
        ServiceResolver.RegisterSingleton<ESalesHttpClientFactory, ESalesHttpClientFactory>();
        ServiceResolver.RegisterSingleton<GarteniaESalesApiAuthChecker, GarteniaESalesApiAuthChecker>();
        // An instance created here, so every resolution shares this one provider.
        ServiceResolver.RegisterInstance<IGarteniaESalesApiConnectorProvider>(new AuthenticatedGarteniaESalesApiConnectorProvider());

        ServiceResolver.RegisterTransient<IOrderTypeApiConnector, OrderTypeApiConnector>();
        ServiceResolver.RegisterTransient<IUnitApiConnector, UnitApiConnector>();
        ServiceResolver.RegisterTransient<IProductApiConnector, ProductApiConnector>();
        ServiceResolver.RegisterTransient<IContainerApiConnector, ContainerApiConnector>();
        ServiceResolver.RegisterTransient<ICustomerApiConnector, CustomerApiConnector>();
        ServiceResolver.RegisterTransient<IAddressApiConnector<DeliveryAddress>, DeliveryAddressApiConnector>();
        ServiceResolver.RegisterTransient<IResourceApiConnector<ResourceContainer>, ResourceContainerApiConnector>();
        ServiceResolver.RegisterTransient<IOrderApiConnector, OrderApiConnector>();
        ServiceResolver.RegisterTransient<IWeighingReceiptApiConnector, WeighingReceiptApiConnector>();
        ServiceResolver.RegisterTransient<IConfigApiConnector, ConfigApiConnector>();

        // Registered as an instance; when the config is incomplete it is registered unloaded and
        // later filled by UpdateServiceExecutionConfig in the first complete cycle.
        var currentServiceSettings = LoadCurrentServiceSettings();
        ServiceResolver.RegisterInstance<IServiceConfig>(currentServiceSettings);
    }

    private static void RegisterServiceServices()
    {
        // A singleton, so all services resolving the batch executer share one instance.
        ServiceResolver.RegisterSingleton<TaskBatchExecuter, TaskBatchExecuter>();
        ServiceResolver.RegisterTransient<IOrderTypeService, OrderTypeService>();
        ServiceResolver.RegisterTransient<IUnitService, UnitService>();
        ServiceResolver.RegisterTransient<IProductService, ProductService>();
        ServiceResolver.RegisterTransient<IContainerService, ContainerService>();
        ServiceResolver.RegisterTransient<ICustomerService, CustomerService>();
        ServiceResolver.RegisterTransient<IDeliveryAddressService, DeliveryAddressService>();
        ServiceResolver.RegisterTransient<IResourceContainerService, ResourceContainerService>();
        ServiceResolver.RegisterTransient<IOrderService, OrderService>();
        ServiceResolver.RegisterTransient<IWeighingReceiptService, WeighingReceiptService>();
    }

    private static void RegisterJobs()
    {
        // Jobs are registered as instances so that restoring, the before and after hooks, and the
        // executer all act on the same objects, and LastExecutionInformation carries over from
        // cycle to cycle.
        ServiceResolver.RegisterInstance(new BaseDataJob());
        ServiceResolver.RegisterInstance(new CustomerDataJob());
        ServiceResolver.RegisterInstance(new OrderDataJob());
    }

    private void RegisterJobExecuter()
    {
        ServiceResolver.RegisterInstance(jobExecuter);
    }

    private static void RestoreLastJobExecutionInformation()
    {
        var baseDataJob     = ServiceResolver.ResolveRequired<BaseDataJob>();
        var customerDataJob = ServiceResolver.ResolveRequired<CustomerDataJob>();
        var orderDataJob    = ServiceResolver.ResolveRequired<OrderDataJob>();

        RestoreLastJobExecutionInformation(baseDataJob);
        RestoreLastJobExecutionInformation(customerDataJob);
        RestoreLastJobExecutionInformation(orderDataJob);
    }

    private static void RestoreLastJobExecutionInformation(Job job)
    {
        var lastInfoFilePath = LastJobRunInfoFile.LastRunInfoFilePathForJob(job);
        // With no saved file, as on a first start, the job keeps its default execution
        // information.
        if (!File.Exists(lastInfoFilePath))
        {
            return;
        }

        var serializedLastExecutionInfo = File.ReadAllText(lastInfoFilePath);
        var lastExecutionInfo           = JsonConvert.DeserializeObject<JobExecutionInformation>(serializedLastExecutionInfo);
        // Replaces whatever execution information the job was constructed with.
        job.LastExecutionInformation = lastExecutionInfo;
    }

    private static async Task AttachLogHandlers()
    {
        // Writes every dispatched event to the console.
        var consoleWriter = new LogEventConsoleWriter(new LogEventConsoleFormatter());

        var logCollector          = ServiceResolver.ResolveRequired<ILogEventCollector>();
        var logEventDispatcher    = ServiceResolver.ResolveRequired<IEventDispatcher<LogEvent>>();

        // Unfiltered handlers receive every event, regardless of level.
        logEventDispatcher?.RegisterUnfilteredHandler(logCollector.OnLogEventOccured);
        logEventDispatcher?.RegisterUnfilteredHandler(consoleWriter.Write);
        
        // Note: ESales log event submission will work correctly on the first attempt only if the config was properly set on this machine before running the client connector.
        if (ConfigIsComplete())
        {
            // When the config is incomplete at startup, these registrations wait until the first
            // complete job cycle calls them in BeforeJobCycleAsync.
            await LogEventESalesApiSender.RegisterLoggingApiConnector();
            await LogEventErrorReporter.RegisterErrorReportSender();
        }

        // Events at Info level or higher, by LogLevel ordering, are passed to the ESales log
        // sender.
        logEventDispatcher?.RegisterFilteredHandler(
            evnt => evnt.Level >= LogLevel.Info,
            LogEventESalesApiSender.Send
        );
        
        // Only events at Error level or higher that are also marked reportable reach the error
        // reporter's collector.
        logEventDispatcher?.RegisterFilteredHandler(
            evnt => evnt.Level >= LogLevel.Error && evnt.IsReportable,
            LogEventErrorReporter.Collect
        );
    }

    private static ServiceConfig LoadCurrentServiceSettings()
    {
        var serviceCfg = new ServiceConfig();
        // An incomplete config leaves the service config unloaded rather than loading it from
        // incomplete settings.
        if (ConfigIsComplete())
        {
            serviceCfg.Load();
        }

        return serviceCfg;
    }
}
