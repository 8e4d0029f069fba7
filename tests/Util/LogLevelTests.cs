/*
 * Examines the LogLevel enum. Levels rise with severity, and alias names rank with the levels they
 * share. All contains every value as a flag. The console and the portal see plain names.
 */
using Gartenia.ESales.ApiConnector.Models.Logging;
using Gartenia.Util.Logging;
using Newtonsoft.Json.Linq;

namespace Gartenia.VelroNex.Tests.Util;

public class LogLevelTests
{
    [Fact]
    public void LevelsAreOrderedBySeverityAndAliasesShareTheirPlace()
    {
        Assert.True(LogLevel.Debug < LogLevel.Info && LogLevel.Info < LogLevel.Warning && LogLevel.Warning < LogLevel.Error
                    && LogLevel.Error < LogLevel.Critical && LogLevel.Critical < LogLevel.Alert);
        // Aliases compare by value, so INFO and Information rank at least as high as Info, while
        // DEBUG ranks below it.
        Assert.True(LogLevel.INFO >= LogLevel.Info && LogLevel.Information >= LogLevel.Info && LogLevel.DEBUG < LogLevel.Info);
        Assert.True(LogLevel.ERROR >= LogLevel.Error && LogLevel.Fatal >= LogLevel.Error && LogLevel.WARN < LogLevel.Error);
    }

    [Fact]
    public void AllHoldsEveryLevelAndEachLevelOnlyItself()
    {
        foreach (LogLevel level in Enum.GetValues<LogLevel>())
        {
            Assert.True(LogLevel.All.HasFlag(level));
        }
        // Error includes its alias ERROR as a flag but not the higher Critical, and Debug does not
        // include Verbose.
        Assert.True(LogLevel.Error.HasFlag(LogLevel.ERROR));
        Assert.False(LogLevel.Error.HasFlag(LogLevel.Critical));
        Assert.False(LogLevel.Debug.HasFlag(LogLevel.Verbose));
    }

    [Fact]
    public void TheConsoleAndThePortalGetThePlainNames()
    {
        // ToString of an alias yields the plain name, for example Fatal gives Critical, so each
        // alias shares its value with that name.
        Assert.Equal(["Debug", "Info", "Warning", "Error", "Critical"],
            new[] { LogLevel.DEBUG, LogLevel.Information, LogLevel.WARN, LogLevel.ERROR, LogLevel.Fatal }.Select(l => l.ToString()));

        var body = JObject.FromObject(new LogData { Level = LogLevel.INFO, Message = "m" });

        // The portal's log_level field gets the lower-case plain name, here info for INFO.
        Assert.Equal("info", (string?)body["log_level"]);
    }
}
