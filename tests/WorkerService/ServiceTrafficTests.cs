/*
 * Drives the job executer and the service configuration against the live portal, to see what the
 * service reports there outside a single job run. RunOneCycle starts the job loop, waits for its
 * first AfterJobCycle event and then cancels the loop. The tests set portal switches beforehand
 * and afterwards count pings and read logs and tasks from the portal. Event handlers are
 * unsubscribed and switches restored in finally blocks, because the executer and the portal are
 * shared with the collection's other tests.
 */
using Gartenia.Util.Events;
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;
using Gartenia.Util.Timing;
using Gartenia.VelroNex.Core.Config.Api;
using Gartenia.VelroNex.Protocol.Messages;
using Gartenia.VelroNex.Protocol.Messages.Api;
using Gartenia.VelroNex.Protocol.Messages.Config;
using Gartenia.VelroNex.Protocol.Transport.Packing;
using Gartenia.VelroNex.WorkerService.Config.Api;
using Gartenia.VelroNex.WorkerService.MessageHandling.Config;
using Gartenia.VelroNex.WorkerService.Jobs;
using static Gartenia.VelroNex.Tests.WorkerService.StandIns;

namespace Gartenia.VelroNex.Tests.WorkerService;

/// <summary>
/// What the running service says to the portal besides the jobs: the switches, the health ping,
/// its log events and the job reports.
/// </summary>
[Collection("Service")]
public class ServiceTrafficTests
{
    private static void RunOneCycle()
    {
        var executer = ServiceResolver.ResolveRequired<JobExecuter>();
        // Completed by the first cycle that ends; TrySetResult ignores any later cycle that ends
        // before cancellation.
        var cycleDone = new TaskCompletionSource();
        Action onDone = () => cycleDone.TrySetResult();
        executer.AfterJobCycle += onDone;
        using var stop = new CancellationTokenSource();
        // A long interval, unlike the 100 ms in the idle-lock test, because the test waits for one
        // cycle only.
        var loop = executer.ExecuteJobLoop(TimeSpan.FromMinutes(10), stop.Token);
        try
        {
            Assert.True(cycleDone.Task.Wait(TimeSpan.FromMinutes(2)), "no cycle ended");
        }
        finally
        {
            executer.AfterJobCycle -= onDone;
            stop.Cancel();
            // Record.Exception swallows whatever the cancelled loop ends with, so cleanup cannot
            // fail the test.
            Record.Exception(loop.Wait);
        }
    }

    /// <summary>
    /// Only pings whose user agent starts with the library name are counted, so other requests
    /// recorded there are ignored.
    /// </summary>
    private static int Pings() => Portal("_standin/pings")!["pings"]!.AsArray().Count(p => ((string?)p!["user_agent"])!.StartsWith("VelroNexCoreLib/"));

    [Fact]
    public void ACycleRunsTheJobsOnlyWhileThePortalSaysSo()
    {
        var customerDataJob = ServiceResolver.ResolveRequired<CustomerDataJob>();
        SetPortalSwitch("transmitData", "0");
        // The time of the last run before the cycle; null when the job has never run.
        var lastRun = customerDataJob.LastExecutionInformation?.DateTime;
        var pings = Pings();

        RunOneCycle();

        // With transmitData at "0", the job's run time stays the same, but the health ping still
        // goes out.
        Assert.Equal(lastRun, customerDataJob.LastExecutionInformation?.DateTime);
        Assert.True(Pings() > pings);

        SetPortalSwitch("transmitData", "1");
        SetPortalSwitch("transmitBaseData", "1");

        RunOneCycle();

        Assert.Equal(JobResultType.Success, customerDataJob.LastExecutionInformation!.Result!.Type);
        Assert.NotEqual(lastRun, customerDataJob.LastExecutionInformation.DateTime);
        // After the single base data run, its switch is back at "0".
        Assert.Equal("0", PortalSwitch("transmitBaseData"));
        Assert.True(File.Exists(LastJobRunInfoFile.LastRunInfoFilePathForJob(ServiceResolver.ResolveRequired<BaseDataJob>())));
        // Polled, because the portal task may appear after the cycle has ended.
        Assert.True(ConditionAwaiter.WaitUntil(() => ((string?)Portal("task/talvalix-error-stammdatenabgleich")?["task"]!["description"])?.Contains("9001") == true,
            TimeSpan.FromSeconds(10)));
    }

    [Fact]
    public void SwitchesThatCouldNotBeLoadedAreNotWrittenBack()
    {
        var serviceConfig = ServiceResolver.ResolveRequired<IServiceConfig>();
        // The cast gives write access through the same resolved config object.
        var appConfig = (IConfigSetter)ServiceResolver.ResolveRequired<IConfigGetter>();
        SetPortalSwitch("transmitData", "1");

        // With a wrong token, Load cannot read the switches, and the following Save must not
        // overwrite the portal's "1" with values it never read.
        appConfig.SetConfigValue("ApiToken", "wrong-token");
        try
        {
            serviceConfig.Load();
        }
        finally
        {
            // Restored in finally, so later calls use the working token.
            appConfig.SetConfigValue("ApiToken", ServiceFixture.ApiToken);
        }
        serviceConfig.Save();

        Assert.Equal("1", PortalSwitch("transmitData"));
        // Reloads with the working token, so the shared config holds the real switches again.
        serviceConfig.Load();
    }

    [Fact]
    public void AnEngagedIdleLockHoldsTheNextCycleUntilItIsReleasedAndAFailedSaveReleasesIt()
    {
        var executer = ServiceResolver.ResolveRequired<JobExecuter>();
        var pendingConfig = ServiceResolver.ResolveRequired<IPendingConfig>();
        var (apiBaseUrl, transmitData) = (pendingConfig.GetConfigValue<string>("ApiBaseUrl"), PortalSwitch("transmitData"));
        SetPortalSwitch("transmitData", "0");
        var cycles = 0;
        // Interlocked and Volatile, because the loop's thread raises the event while the test
        // thread reads the counter.
        Action count = () => Interlocked.Increment(ref cycles);
        executer.AfterJobCycle += count;
        using var stop = new CancellationTokenSource();
        Task? loop = null;
        try
        {
            // A URL without its scheme is saved, then fails the health ping.
            var save = new ApiConfigSaveRequestHandler().Handle(Envelope.WithMessage<ApiConfigSaveRequest>(
                new JsonMessagePacker().Pack(new ApiConfigSaveRequest { ApiBaseUrl = "esales.example.com", ApiToken = ServiceFixture.ApiToken })));
            // The save must answer Failure; the pending URL is then set back to the value read at
            // the start and saved.
            Assert.Equal(RequestResultType.Failure, new JsonMessagePacker().UnpackAs<ConfigSaveResponse>(save.ResponseEnvelope.Message).ResultType);
            pendingConfig.SetConfigValue("ApiBaseUrl", apiBaseUrl);
            pendingConfig.Save();

            loop = executer.ExecuteJobLoop(TimeSpan.FromMilliseconds(100), stop.Token);
            // Two cycles within ten seconds show that the failed save left no idle lock engaged.
            Assert.True(ConditionAwaiter.WaitUntil(() => Volatile.Read(ref cycles) >= 2, TimeSpan.FromSeconds(10)), "the failed save left the lock engaged");

            executer.EngageIdleLock();
            // The first sleep lets a cycle already under way finish; the count taken after it must
            // not rise during the next second.
            Thread.Sleep(500);
            var cyclesWhileLocked = Volatile.Read(ref cycles);
            Thread.Sleep(1000);
            Assert.Equal(cyclesWhileLocked, Volatile.Read(ref cycles));

            executer.DisengageIdleLock();
            Assert.True(ConditionAwaiter.WaitUntil(() => Volatile.Read(ref cycles) > cyclesWhileLocked, TimeSpan.FromSeconds(10)));
        }
        finally
        {
            // Disengaged again here, so a failure above cannot leave the executer locked for other
            // tests.
            executer.DisengageIdleLock();
            executer.AfterJobCycle -= count;
            stop.Cancel();
            Record.Exception(() => loop?.Wait());
            SetPortalSwitch("transmitData", transmitData!);
        }
    }

    [Fact]
    public void LogEventsFromInfoOnReachThePortal()
    {
        var dispatcher = ServiceResolver.ResolveRequired<IEventDispatcher<LogEvent>>();
        var marker = Guid.NewGuid().ToString();

        // Both events carry the same GUID marker, so only this test's entries can match.
        dispatcher.Signal(Log.From(GetType()).As(LogLevel.Debug).Stating("debug " + marker).Raise());
        dispatcher.Signal(Log.From(GetType()).As(LogLevel.Info).Stating("info " + marker).Raise());

        bool Logged(string text) => Portal("_standin/logs")!["logs"]!.AsArray().Any(l => ((string?)l!["log_message"])!.Contains(text));
        Assert.True(ConditionAwaiter.WaitUntil(() => Logged("info " + marker), TimeSpan.FromSeconds(10)));
        // Checked only after the Info event has arrived, so the Debug event had the same time to
        // arrive.
        Assert.False(Logged("debug " + marker));
    }
}
