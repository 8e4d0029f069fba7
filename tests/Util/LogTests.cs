/*
 * Sets and unsets global log context keys from one task while another task keeps raising log
 * events. None of the test's keys may remain once the writer has finished.
 */
using Gartenia.Util.Logging;

namespace Gartenia.VelroNex.Tests.Util;

public class LogTests
{
    [Fact]
    public void TheGlobalContextMayChangeWhileOtherThreadsLog()
    {
        var keys = Enumerable.Range(0, 100).Select(i => $"{nameof(LogTests)}-{i}").ToArray();
        var writer = Task.Run(() =>
        {
            for (var round = 0; round < 200; round++)
            {
                Array.ForEach(keys, key => Log.SetGlobalContext(key, $"{round}"));
                Array.ForEach(keys, Log.UnsetGlobalContext);
            }
        });
        var reader = Task.Run(() =>
        {
            while (!writer.IsCompleted)
            {
                // Each raise reads the global context while the writer changes it, so a clash
                // would fault this task and make WaitAll throw.
                Log.From(GetType()).Raise();
            }
        });

        Task.WaitAll(writer, reader);

        Assert.DoesNotContain(Log.From(GetType()).Raise().Context.Keys, keys.Contains);
    }
}
