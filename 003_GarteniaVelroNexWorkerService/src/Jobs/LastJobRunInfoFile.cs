namespace Gartenia.VelroNex.WorkerService.Jobs;

/// <summary>
/// Fixes one last-run file per sync type, all beside the executable.
/// </summary>
public class LastJobRunInfoFile
{
    private static string TargetFolderPath()
    {
        // BaseDirectory, not the working directory, which for a Windows service differs from the
        // install folder.
        var executingAssemblyLocation = AppDomain.CurrentDomain.BaseDirectory;
        return executingAssemblyLocation;
    }

    public static string BaseDataJobLastRunInfoFilePath()
    {
        var filePath = Path.Combine(TargetFolderPath(), "BaseDataJobLastRunInfo.json");
        return filePath;
    }

    public static string CustomerDataJobLastRunInfoFilePath()
    {
        var filePath = Path.Combine(TargetFolderPath(), "CustomerDataJobLastRunInfo.json");
        return filePath;
    }

    public static string OrderDataJobLastRunInfoFilePath()
    {
        var filePath = Path.Combine(TargetFolderPath(), "OrderDataJobLastRunInfo.json");
        return filePath;
    }

    /// <summary>
    /// Matches the runtime type; a new Job subclass needs its own entry here or this throws
    /// ArgumentException.
    /// </summary>
    public static string LastRunInfoFilePathForJob(Job job)
    {
        return job switch
        {
            BaseDataJob => BaseDataJobLastRunInfoFilePath(),
            CustomerDataJob => CustomerDataJobLastRunInfoFilePath(),
            OrderDataJob => OrderDataJobLastRunInfoFilePath(),
            _ => throw new ArgumentException("Unknown job type")
        };
    }
}
