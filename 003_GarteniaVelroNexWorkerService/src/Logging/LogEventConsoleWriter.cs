/*
 * Writes each formatted log event to standard output in a colour chosen by its level.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.VelroNex.WorkerService.Logging.Api;
using Gartenia.Util.Logging;

namespace Gartenia.VelroNex.WorkerService.Logging;

[ExcludeFromCodeCoverage]
public class LogEventConsoleWriter
{
    private readonly ILogEventFormatter _formatter;

    public LogEventConsoleWriter(ILogEventFormatter formatter)
    {
        _formatter = formatter;
    }

    /// <summary>
    /// The colour is set before writing and afterwards set to White, not restored to its earlier
    /// value. Levels not listed fall back to DarkGray. The message goes straight to a
    /// standard-output stream that is opened for this call and disposed after it.
    /// </summary>
    public void Write(LogEvent logEvent)
    {
        var message = _formatter.Format(logEvent);

        Console.ForegroundColor = logEvent.Level switch
        {
            LogLevel.Information => ConsoleColor.White,
            LogLevel.Warning => ConsoleColor.DarkYellow,
            LogLevel.Error => ConsoleColor.Red,
            LogLevel.Critical or LogLevel.Fatal => ConsoleColor.DarkRed,
            _ => ConsoleColor.DarkGray
        };

        using var stdOut = Console.OpenStandardOutput();
        stdOut.Write(message);

        Console.ForegroundColor = ConsoleColor.White;
    }
}
