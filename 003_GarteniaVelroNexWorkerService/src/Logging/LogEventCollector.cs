/*
 * Keeps an in-memory list of log events and removes entries older than a time threshold. Events
 * arrive through OnLogEventOccured. Callers read them back as filtered copies. A single private
 * lock guards the list for both inserts and reads, so the two can run on different threads.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.VelroNex.WorkerService.Logging.Api;
using Gartenia.Util.Logging;

namespace Gartenia.VelroNex.WorkerService.Logging;

public class LogEventCollector: ILogEventCollector
{
    private TimeSpan keepingThreshold;
    private LogEventCollectorHouseKeepingPolicy houseKeepingPolicy;

    /// <summary>
    /// Every access in this class goes through lockObj; the list is only mutated while that lock is
    /// held.
    /// </summary>
    protected readonly List<LogEvent> logEventCollection;
    private readonly object lockObj = new();

    /// <summary>
    /// RemoveBeforeAdd prunes old events before each insert. AddBeforeRemove prunes afterwards,
    /// which also drops an incoming event that is already older than the threshold.
    /// </summary>
    public LogEventCollector(TimeSpan keepingThreshold, LogEventCollectorHouseKeepingPolicy houseKeepingPolicy = LogEventCollectorHouseKeepingPolicy.RemoveBeforeAdd)
    {
        this.keepingThreshold = keepingThreshold;
        this.houseKeepingPolicy = houseKeepingPolicy;
        this.logEventCollection = new List<LogEvent>();
    }

    public void OnLogEventOccured(LogEvent evnt)
    {
        lock (lockObj)
        {
            if (houseKeepingPolicy == LogEventCollectorHouseKeepingPolicy.RemoveBeforeAdd)
            {
                // Pruning before the add keeps the new event even if its timestamp is already past
                // the threshold; such an event is removed on the next insert.
                this.logEventCollection.RemoveAll(OlderThanThreshold);
            }

            this.logEventCollection.Add(evnt);

            if (houseKeepingPolicy == LogEventCollectorHouseKeepingPolicy.AddBeforeRemove)
            {
                this.logEventCollection.RemoveAll(OlderThanThreshold);
            }
        }
    }

    public List<LogEvent> GetLogEventCollection(LogLevel logLevelFilter = LogLevel.All)
    {
        lock (lockObj)
        {
            // ToList builds a new list, so the caller can enumerate it after the lock is released.
            // HasFlag keeps an event only when every bit of its level is set in the filter.
            return logEventCollection
                .Where(ev => logLevelFilter.HasFlag(ev.Level))
                .ToList();
        }
    }

    private bool OlderThanThreshold(LogEvent evnt)
    {
        // Age is measured against the current UTC time at each check. With a 5-minute threshold,
        // an event stamped 6 minutes ago is removed, while one stamped exactly 5 minutes ago stays
        // because the test is strictly greater.
        var age = DateTime.UtcNow - evnt.DateTime;
        return age > keepingThreshold; 
    }
}
