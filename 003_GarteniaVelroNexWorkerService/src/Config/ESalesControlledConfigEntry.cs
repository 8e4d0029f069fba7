/*
 * Pairs a path and key on the sales side with a local config key, and carries a current value and
 * a flag saying whether it changed since the last load. Only the value and flag can change after
 * construction.
 */
namespace Gartenia.VelroNex.WorkerService.Config;

public class ESalesControlledConfigEntry
{
    public ESalesControlledConfigEntry (string salesConfigPath, string salesConfigKey, string localConfigKey)
    {
        LocalConfigKey = localConfigKey;
        SalesConfigPath = salesConfigPath;
        SalesConfigKey = salesConfigKey;
    }

    public string LocalConfigKey { get; }
    public string SalesConfigPath { get; }
    public string SalesConfigKey { get; }
    public string Value { get; set; }
    public bool ChangedSinceLastLoad { get; set; }
}
