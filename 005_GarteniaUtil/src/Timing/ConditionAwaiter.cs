namespace Gartenia.Util.Timing
{
    public class ConditionAwaiter
    {
        /// <summary>
        /// Polls the condition on a thread-pool thread every interval ms and returns true if it
        /// holds before the timeout. A null timeout waits indefinitely. Polling stops when the
        /// method returns, and an exception thrown by the condition is rethrown here.
        /// </summary>
        public static bool WaitUntil(Func<bool> condition, TimeSpan? timeout = null, int conditionCheckingIntervalMilliseconds = 25)
            => WaitUntilAsync(condition, timeout, conditionCheckingIntervalMilliseconds).GetAwaiter().GetResult();

        /// <summary>
        /// Same contract as WaitUntil, but awaits rather than blocking the calling thread.
        /// </summary>
        public static async Task<bool> WaitUntilAsync(Func<bool> condition, TimeSpan? timeout = null, int conditionCheckingIntervalMilliseconds = 25)
        {
            var cancellation = new CancellationTokenSource();
            var conditionCheck = Task.Run(async () =>
            {
                while (!condition())
                {
                    await Task.Delay(conditionCheckingIntervalMilliseconds, cancellation.Token);
                }
            });

            var timeoutCheck = Task.Run(async () => { await Task.Delay(timeout ?? Timeout.InfiniteTimeSpan, cancellation.Token); });

            var completedTask = await Task.WhenAny(conditionCheck, timeoutCheck);
            cancellation.Cancel();
            await completedTask;
            return (completedTask != timeoutCheck);
        }
    }
}
