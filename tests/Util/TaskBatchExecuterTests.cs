/*
 * Tests retrying on a chosen exception type. The call repeats while it throws
 * RecoverableEndpointException, up to the attempt count. Any other exception passes straight
 * through.
 */
using Gartenia.ESales.ApiConnector.Endpoints;
using Gartenia.Util.Tasks;

namespace Gartenia.VelroNex.Tests.Util;

public class TaskBatchExecuterTests
{
    [Fact]
    public async Task ARecoverableFailureIsRetriedUntilItSucceedsOrTheAttemptsRunOut()
    {
        var calls = 0;
        var result = await TaskBatchExecuter.RetryOnExceptionAsync<int, RecoverableEndpointException>(5, async () =>
        {
            await Task.Yield();
            // The call fails on calls 1 and 2 and returns on call 3, so the result is 3, reached
            // within the 5 allowed attempts.
            if (++calls < 3) throw new RecoverableEndpointException("busy");
            return calls;
        }, [TimeSpan.Zero]);

        Assert.Equal(3, result);

        calls = 0;
        await Assert.ThrowsAsync<RecoverableEndpointException>(() => TaskBatchExecuter.RetryOnExceptionAsync<int, RecoverableEndpointException>(2,
            () => { calls++; throw new RecoverableEndpointException("down"); }, [TimeSpan.Zero]));
        // With 2 attempts, the action runs exactly twice before the recoverable exception reaches
        // the caller.
        Assert.Equal(2, calls);
        await Assert.ThrowsAsync<InvalidOperationException>(() => TaskBatchExecuter.RetryOnExceptionAsync<int, RecoverableEndpointException>(5,
            () => throw new InvalidOperationException(), [TimeSpan.Zero]));
    }
}
