/*
 * Holds the outcome of a configuration check. Since the constructor is private, instances come
 * only from the Success and Failure factories, which default the message to an empty string.
 */
namespace Gartenia.VelroNex.WorkerService.MessageHandling.Config;

public class ConfigCheckResult
{
    public ConfigCheckResultType ResultType { get; init; }
    /// <summary>
    /// Never null when built through the factories unless null is passed explicitly.
    /// </summary>
    public string Message { get; init; }

    private ConfigCheckResult(ConfigCheckResultType resultType, string message)
    {
        ResultType = resultType;
        Message = message;
    }

    public static ConfigCheckResult Success(string message = "")
    {
        return new ConfigCheckResult(ConfigCheckResultType.Success, message);
    }

    public static ConfigCheckResult Failure(string message = "")
    {
        return new ConfigCheckResult(ConfigCheckResultType.Failure, message);
    }
}
