/*
 * Runs the synchronization jobs repeatedly on a background task until cancelled. Each cycle marks
 * the executer Running and reads the ExecuteJobs switch from service configuration. If the switch
 * is set, it runs the base data job only when its one-shot flag is on, then the customer and order
 * data jobs, firing before and after events around each. An error from any job is logged and the
 * loop carries on. Between cycles it returns to Idle, saves pending config changes, waits the
 * given interval, and then holds while the idle lock is engaged.
 */
using Gartenia.VelroNex.Core.Config.Api;
using Gartenia.VelroNex.WorkerService.Config.Api;
using Gartenia.VelroNex.WorkerService.Jobs;
using Gartenia.Util.Events;
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;
using Gartenia.Util.Timing;

namespace Gartenia.VelroNex.WorkerService.Jobs;

public class JobExecuter
{
    public virtual JobExecutionState CurrentState { get; private set; }

    public event Action? BeforeJobCycle;
    public event Action? OnJobCycleStart;

    public event Action? BeforeBaseDataJob;
    public event Action? AfterBaseDataJob;
    public event Action? BeforeCustomerDataJob;
    public event Action? AfterCustomerDataJob;
    public event Action? BeforeOrderDataJob;
    public event Action? AfterOrderDataJob;

    public event Action? OnJobCycleEnd;
    public event Action? AfterJobCycle;

    protected IEventDispatcher<LogEvent>? logEventDispatcher;
    
    /// <summary>
    /// Set through EngageIdleLock and DisengageIdleLock and checked only after the delay at the end
    /// of a cycle, so engaging it does not interrupt a cycle already running.
    /// </summary>
    private bool lockedInIdleState;

    public JobExecuter()
    {
        CurrentState = JobExecutionState.Idle;
    }

    public Task ExecuteJobLoop(TimeSpan idleTimeBetweenJobRuns, CancellationToken cancellationToken)
    {
        // Task.Run with the token returns an already cancelled task if the token is cancelled
        // before the loop starts.
        return Task.Run(async () => await JobLoop(idleTimeBetweenJobRuns, cancellationToken), cancellationToken);
    }

    public void EngageIdleLock() => lockedInIdleState = true;
    public void DisengageIdleLock() => lockedInIdleState = false;

    private async Task JobLoop(TimeSpan idleTimeBetweenJobRuns, CancellationToken cancellationToken)
    {
        // Resolved once per loop, so every cycle reads and writes the same config object.
        var serviceConfig = ServiceResolver.ResolveRequired<IServiceConfig>();
        logEventDispatcher = ServiceResolver.ResolveOptional<IEventDispatcher<LogEvent>>();
        
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                CurrentState = JobExecutionState.Running;
                BeforeJobCycle?.Invoke();
                // Read every cycle, so toggling ExecuteJobs takes effect at the next cycle; when
                // it is false, only BeforeJobCycle and AfterJobCycle fire.
                var executeJobs = serviceConfig.GetConfigValue<bool>("ExecuteJobs");
                if (executeJobs)
                {
                    OnJobCycleStart?.Invoke();
                    
                    var executeBaseDataJobWithNextCycle = serviceConfig.GetConfigValue<bool>("ExecuteBaseDataJobWithNextCycle");
                    if (executeBaseDataJobWithNextCycle)
                    {
                        if (!cancellationToken.IsCancellationRequested)
                        {
                            BeforeBaseDataJob?.Invoke();
                            var baseDataJob = ServiceResolver.ResolveRequired<BaseDataJob>();
                            await baseDataJob.ExecuteNow(cancellationToken);
                            AfterBaseDataJob?.Invoke();
                        }

                        // Reached only if the base data job did not throw, so a failing run leaves
                        // the flag on and retries next cycle; the flag is also cleared when
                        // cancellation skipped the job.
                        serviceConfig.SetConfigValue("ExecuteBaseDataJobWithNextCycle", false);
                        serviceConfig.Save();
                    }
                        
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        BeforeCustomerDataJob?.Invoke();
                        var customerDataJob = ServiceResolver.ResolveRequired<CustomerDataJob>();
                        await customerDataJob.ExecuteNow(cancellationToken);
                        AfterCustomerDataJob?.Invoke();
                    }
                    
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        BeforeOrderDataJob?.Invoke();
                        var orderDataJob = ServiceResolver.ResolveRequired<OrderDataJob>();
                        await orderDataJob.ExecuteNow(cancellationToken);
                        AfterOrderDataJob?.Invoke();
                    }
                    
                    OnJobCycleEnd?.Invoke();
                }
            }
            catch (Exception ex)
            {
                // An exception from any job skips the remaining jobs, their After events and
                // OnJobCycleEnd for this cycle, but the while loop goes on to the next cycle.
                LogCriticalJobLoopError("Jobausführung fehlgeschlagen: " + ex.Message);
            }
            finally
            {
                // Runs even after a failure, so AfterJobCycle always fires and CurrentState always
                // returns to Idle.
                CurrentState = JobExecutionState.Idle;
                AfterJobCycle?.Invoke();
                
                // Saves config changes made during the cycle that were not yet written.
                if (serviceConfig.HasUnsavedChanges())
                    serviceConfig.Save();
                
                if (!cancellationToken.IsCancellationRequested)
                {
                    // If cancellation happens during this delay, Task.Delay throws and the loop
                    // ends with that exception instead of reaching the while check.
                    await Task.Delay(idleTimeBetweenJobRuns, cancellationToken);
                    // Waits while the idle lock is held, polling every 25 ms, however long that is,
                    // unless the service is stopped.
                    await ConditionAwaiter.WaitUntilAsync(() => !lockedInIdleState || cancellationToken.IsCancellationRequested, null, 25);
                }
            }
        }
    }
    
    /// <summary>
    /// Logs under the fixed job-execution concern; like Job's helpers, it only signals when a
    /// dispatcher was resolved.
    /// </summary>
    private void LogCriticalJobLoopError(string message)
    {
        var logEvent = Log.From(GetType()).Concerning("Jobausführung").As(LogLevel.Critical).Stating(message).Raise();
        logEventDispatcher?.Signal(logEvent);
    }
}
