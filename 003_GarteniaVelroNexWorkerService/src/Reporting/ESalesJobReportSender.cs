/*
 * Collects log events per job during one job cycle and, when the cycle is finished, turns each
 * job's events into a task in the ESales task center. StartReportingForJobCycleWithId sets the run
 * id and clears earlier events, and AddReportLineFromEvent groups events by the JobIdentifier in
 * their context. FinishReport fetches the task whose code is derived from that identifier, then
 * reopens and rewrites it if found or creates a new one otherwise. The task description is an HTML
 * list grouped by module. Failures of the task API are logged and, when a dispatcher is
 * registered, signalled as error events instead of being thrown.
 */
using System.Net;
using Gartenia.VelroNex.Core.ESales.Api;
using Gartenia.VelroNex.WorkerService.Reporting.Api;
using Gartenia.ESales.ApiConnector.Models.Taskcenter;
using Gartenia.Util.Events;
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;

namespace Gartenia.VelroNex.WorkerService.Reporting;

public class ESalesJobReportSender : IJobReportSender
{
    /// <summary>
    /// Optional, so error events are dropped silently when no dispatcher is registered.
    /// </summary>
    private readonly IEventDispatcher<LogEvent>? logEventDispatcher = ServiceResolver.ResolveOptional<IEventDispatcher<LogEvent>>();
    private readonly ITaskApiConnector taskApiConnector = ServiceResolver.ResolveRequired<ITaskApiConnector>();
        
    /// <summary>
    /// Shown in each report heading; without a started cycle the heading says "no ID".
    /// </summary>
    private string? jobRunUuid;
    private Dictionary<string, List<LogEvent>> reportEvents = new();
    
    public void StartReportingForJobCycleWithId(string jobRunUuid)
    {
        this.jobRunUuid = jobRunUuid;
        reportEvents = new Dictionary<string, List<LogEvent>>();
    }

    public void AddReportLineFromEvent(LogEvent evnt)
    {
        // Events without a JobIdentifier in their context are not reported.
        evnt.Context.TryGetValue("JobIdentifier", out var jobIdentifier);
        if (jobIdentifier != null)
        {
            reportEvents.TryGetValue(jobIdentifier, out var jobRelatedEvents);
            if (jobRelatedEvents != null)
            {
                jobRelatedEvents.Add(evnt);
            }
            else
            {
                jobRelatedEvents = [evnt];
            }
            
            // Needed for the first event of a job, whose new list is not yet in the dictionary.
            reportEvents[jobIdentifier] = jobRelatedEvents;
        }
    }

    public void FinishReport()
    {
        // FinishSingleJobReport is async void, so this loop starts the report for each job without
        // waiting, and FinishReport may return before any task has been fetched or written.
        foreach (var (jobIdentifier, jobRelatedEvents) in reportEvents)
        {
            FinishSingleJobReport(jobIdentifier, jobRelatedEvents);
        }
    }

    private async void FinishSingleJobReport(string jobIdentifier, List<LogEvent> jobRelatedEvents)
    {
        if (jobRelatedEvents.Count > 0)
        {
            var taskCode = BuildTaskCodeFromJobIdentifier(jobIdentifier);
            // If fetching fails, existingTask stays null and a new task is created.
            Gartenia.ESales.ApiConnector.Models.Taskcenter.Task? existingTask = null;
            try
            {
                existingTask = await taskApiConnector.Get(taskCode);
            }
            catch (Exception exception)
            {
                var errorEvent =
                    Log.From(GetType()).As(LogLevel.Error).Concerning("Job Report")
                        .Stating($"Abrufen des Fehlerberichtes für den Job '{jobIdentifier}' fehlgeschlagen. {exception.Message}")
                        .Raise();
                logEventDispatcher?.Signal(errorEvent);
            }

            if (null != existingTask)
            {
                UpdateExistingTask(existingTask, jobRelatedEvents);
            }
            else
            {
                CreateNewTask(jobIdentifier, jobRelatedEvents);
            }
        }
    }

    /// <summary>
    /// The code is lower-cased, so identifiers differing only in case map to the same task, e.g.
    /// "OrderData" gives "talvalix-error-orderdata".
    /// </summary>
    private static string BuildTaskCodeFromJobIdentifier(string jobIdentifier)
    {
        return $"talvalix-error-{jobIdentifier.ToLower()}";
    }

    private void CreateNewTask(string jobIdentifier, List<LogEvent> reportEvents)
    {
        var newTask = BuildNewTask(jobIdentifier, reportEvents);
        try
        {
            taskApiConnector.Create(newTask);
        }
        catch (Exception exception)
        {
            var errorEvent =
                Log.From(GetType()).As(LogLevel.Error).Concerning("Job Report")
                    .Stating($"Während der Erstellung des Fehlerberichtes '{newTask.Title}' sind Fehler aufgetreten. {exception.Message}")
                    .Raise();
            logEventDispatcher?.Signal(errorEvent);
        }
    }

    private void UpdateExistingTask(Gartenia.ESales.ApiConnector.Models.Taskcenter.Task task, List<LogEvent> reportEvents)
    {
        // Reopens the task and replaces the old description with this cycle's events rather than
        // appending to it.
        task.IsCompleted = false;
        task.Description = BuildReportContent(reportEvents);
        try
        {
            taskApiConnector.Update(task);
        }
        catch (Exception exception)
        {
            var errorEvent =
                Log.From(GetType()).As(LogLevel.Error).Concerning("Job Report")
                    .Stating($"Während der Aktualisierung des Fehlerberichtes '{task.Title}' sind Fehler aufgetreten. {exception.Message}")
                    .Raise();
            logEventDispatcher?.Signal(errorEvent);
        }
    }

    private Gartenia.ESales.ApiConnector.Models.Taskcenter.Task BuildNewTask(string jobIdentifier, List<LogEvent> reportEvents)
    {
        return new Gartenia.ESales.ApiConnector.Models.Taskcenter.Task
        {
            Code = BuildTaskCodeFromJobIdentifier(jobIdentifier),
            Title = $"Talvalix Datenprobleme {jobIdentifier}",
            Description = BuildReportContent(reportEvents),
            Priority = TaskPriority.High,
            Category = TaskCategory.Configuration,
            IsCompleted = false
        };
    }

    private string BuildReportContent(List<LogEvent> reportEvents)
    {
        // OrderBy is stable, so events of one module keep their arrival order. First needs a
        // non-empty list, which the count check in FinishSingleJobReport ensures.
        var sortedEvents = reportEvents.OrderBy(e => e.Module).ToList();
        var currentModule = sortedEvents.First().Module;
        // Every inserted value is HTML-encoded before it is placed into the markup.
        var reportContent = $"<section class=\"erp-report-content\"><h2>Datenprobleme bei Jobausführung <small>({WebUtility.HtmlEncode(jobRunUuid ?? "no ID")})</small></h2><div class=\"module\">Bereich {WebUtility.HtmlEncode($"{currentModule}")}</div><ul>";
        foreach (var reportEvent in sortedEvents)
        {
            // Starts a new module block whenever the module changes: events with modules B, A, B
            // become block A with one item, then block B with two.
            if (currentModule != reportEvent.Module)
            {
                reportContent += $"</ul><div class=\"module\">Bereich {WebUtility.HtmlEncode($"{reportEvent.Module}")}</div><ul>";
                currentModule = reportEvent.Module;
            }
            
            // A report hint adds a solution line under the problem.
            if (!string.IsNullOrEmpty(reportEvent.ReportHint))
            {
                reportContent += $"<li><div class=\"problem\">{WebUtility.HtmlEncode($"{reportEvent.Message}")}</div><div class=\"solution\"><strong>Problembehebung:</strong> {WebUtility.HtmlEncode(reportEvent.ReportHint)}</div></li>";
            }
            else
            {
                reportContent += $"<li><div class=\"problem\">{WebUtility.HtmlEncode($"{reportEvent.Message}")}</div></li>";
            }
        }
        reportContent += "</ul></section>";

        return reportContent;
    }
}
