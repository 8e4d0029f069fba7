/*
 * Tests the sync and async waits of ConditionAwaiter. An exception from the condition propagates
 * out of the wait. A condition that never holds gives false at the timeout and stops being polled.
 */
using Gartenia.Util.Timing;

namespace Gartenia.VelroNex.Tests.Util;

public class ConditionAwaiterTests
{
    [Fact]
    public async Task AConditionThatThrowsFailsTheWait()
    {
        Assert.Throws<InvalidOperationException>(() => ConditionAwaiter.WaitUntil(() => throw new InvalidOperationException(), TimeSpan.FromSeconds(5)));
        await Assert.ThrowsAsync<InvalidOperationException>(() => ConditionAwaiter.WaitUntilAsync(() => throw new InvalidOperationException(), TimeSpan.FromSeconds(5)));
    }

    [Fact]
    public async Task PollingEndsWhenTheWaitTimesOut()
    {
        var polls = 0;
        bool Never() { Interlocked.Increment(ref polls); return false; }

        Assert.False(ConditionAwaiter.WaitUntil(Never, TimeSpan.FromMilliseconds(100), 5));
        Assert.False(await ConditionAwaiter.WaitUntilAsync(Never, TimeSpan.FromMilliseconds(100), 5));
        // Polls are counted once the waits have returned and again after a longer pause. Equal
        // counts show that no polling loop keeps running behind a timed-out wait.
        await Task.Delay(50);
        var pollsAfterTheWaits = Volatile.Read(ref polls);
        await Task.Delay(200);

        Assert.Equal(pollsAfterTheWaits, Volatile.Read(ref polls));
    }
}
