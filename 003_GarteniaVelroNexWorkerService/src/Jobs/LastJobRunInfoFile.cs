/*
 * Builds the paths of the JSON files that hold the last run information for each of the three job
 * types, all placed in the application's base directory.
 */
namespace Gartenia.VelroNex.WorkerService.Jobs;

public class LastJobRunInfoFile
{
    private static string TargetFolderPath()
    {
        return AppDomain.CurrentDomain.BaseDirectory;
    }

    public static string BaseDataJobLastRunInfoFilePath()
    {
        return Path.Combine(TargetFolderPath(), "BaseDataJobLastRunInfo.json");
    }

    public static string CustomerDataJobLastRunInfoFilePath()
    {
        return Path.Combine(TargetFolderPath(), "CustomerDataJobLastRunInfo.json");
    }

    public static string OrderDataJobLastRunInfoFilePath()
    {
        return Path.Combine(TargetFolderPath(), "OrderDataJobLastRunInfo.json");
    }

    /// <summary>
    /// Matches on runtime type, so a subclass of one of these jobs gets its parent's file; any
    /// other Job subclass throws ArgumentException.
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
