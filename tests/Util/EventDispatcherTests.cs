/*
 * Tests EventDispatcher. Unfiltered handlers receive every signaled event, and filtered ones
 * receive only what their predicate passes. A handler that cancels an event stops its delivery to
 * handlers registered after it.
 */
using Gartenia.Util.Events;
using Gartenia.Util.Logging;

namespace Gartenia.VelroNex.Tests.Util;

public class EventDispatcherTests
{
    /// <summary>
    /// Builds a log event of the given level through the logging API, to be signaled directly to
    /// the dispatcher.
    /// </summary>
    private static LogEvent Event(LogLevel level) => Log.From(typeof(EventDispatcherTests)).As(level).Raise();

    [Fact]
    public void FilteredHandlersGetOnlyWhatTheirFilterPassesAndUnfilteredOnesGetEverything()
    {
        var dispatcher = new EventDispatcher<LogEvent>();
        var all = new List<LogLevel>();
        var infoAndAbove = new List<LogLevel>();
        dispatcher.RegisterUnfilteredHandler(e => all.Add(e.Level));
        // With the predicate Level >= Info, Debug is dropped and Warning passes, which relies on
        // levels being ordered by severity.
        dispatcher.RegisterFilteredHandler(e => e.Level >= LogLevel.Info, e => infoAndAbove.Add(e.Level));

        dispatcher.Signal(Event(LogLevel.Debug));
        dispatcher.Signal(Event(LogLevel.Warning));

        Assert.Equal([LogLevel.Debug, LogLevel.Warning], all);
        Assert.Equal([LogLevel.Warning], infoAndAbove);
    }

    [Fact]
    public void ACanceledEventReachesNoLaterHandler()
    {
        var dispatcher = new EventDispatcher<LogEvent>();
        var reached = 0;
        // Registration order matters: the cancelling handler comes first, so the counting handler
        // must never run.
        dispatcher.RegisterUnfilteredHandler(e => e.Cancel());
        dispatcher.RegisterUnfilteredHandler(e => reached++);

        dispatcher.Signal(Event(LogLevel.Error));

        Assert.Equal(0, reached);
    }
}
