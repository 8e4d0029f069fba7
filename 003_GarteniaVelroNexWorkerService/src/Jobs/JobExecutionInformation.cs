/*
 * Pairs the time of a job execution with its result; the result is optional and may stay null.
 */
using System;

namespace Gartenia.VelroNex.WorkerService.Jobs;

public class JobExecutionInformation
{
    public DateTime DateTime { get; set; }
    public JobResult? Result { get; set; }
    
    public JobExecutionInformation(DateTime executionDateTime, JobResult? executionResult = null)
    {
        DateTime = executionDateTime;
        Result = executionResult;
    }
}
