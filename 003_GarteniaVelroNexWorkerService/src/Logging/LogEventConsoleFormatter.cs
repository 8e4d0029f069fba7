/*
 * Renders one log event as a single line and returns it as bytes in the console's current output
 * encoding. The line holds the timestamp, the padded level and the message, then optional module
 * and context parts. A newline ends it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Gartenia.VelroNex.WorkerService.Logging.Api;
using Gartenia.Util.Logging;

namespace Gartenia.VelroNex.WorkerService.Logging;

public class LogEventConsoleFormatter: ILogEventFormatter
{
    [ExcludeFromCodeCoverage]
    public ReadOnlySpan<byte> Format(LogEvent logEvent)
    {
        var stringBuilder = new StringBuilder();

        stringBuilder.Append($"[{logEvent.DateTime}]");
        // PadRight(8) aligns messages for level names up to eight characters; longer names are
        // kept whole.
        stringBuilder.Append($"[{logEvent.Level.ToString().PadRight(8)}]");
        stringBuilder.Append($": {logEvent.Message}");

        if (!string.IsNullOrEmpty(logEvent.Module))
        {
            stringBuilder.Append($" [Module: {logEvent.Module}]");
        }

        if (logEvent.Context.Count > 0)
        {
            var contextList = new List<string>();
            foreach (var cont in logEvent.Context)
            {
                // Pairs follow the context collection's enumeration order and are joined as "a=1;
                // b=2".
                contextList.Add(cont.Key + "=" + cont.Value);
            }
            stringBuilder.Append($" [Context: {string.Join("; ", contextList)}]");
        }

        return Console.OutputEncoding.GetBytes(stringBuilder.AppendLine().ToString());
    }
}
