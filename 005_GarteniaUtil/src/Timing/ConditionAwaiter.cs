namespace Gartenia.Util.Timing
{
    public class ConditionAwaiter
    {
        /// <summary>
        /// Polls the condition on a thread-pool thread every interval ms and returns true if it
        /// holds before the timeout. A null timeout waits indefinitely.
        /// </summary>
        public static bool WaitUntil(Func<bool> condition, TimeSpan? timeout = null, int conditionCheckingIntervalMilliseconds = 25)
        {
            var conditionCheck = Task.Run(async () =>
            {
                while (!condition())
                {
                    await Task.Delay(conditionCheckingIntervalMilliseconds);
                }
            });

            var timeoutCheck = Task.Run(async () => { await Task.Delay(timeout ?? Timeout.InfiniteTimeSpan); });

            // WaitAny returns the array index, so 0 means conditionCheck finished first.
            int taskCompleted = Task.WaitAny(conditionCheck, timeoutCheck);
            return taskCompleted == 0; // conditionCheck
        }

        /// <summary>
        /// Same contract as WaitUntil, but awaits rather than blocking the calling thread.
        /// </summary>
        public static async Task<bool> WaitUntilAsync(Func<bool> condition, TimeSpan? timeout = null, int conditionCheckingIntervalMilliseconds = 25)
        {
            var conditionCheck = Task.Run(async () =>
            {
                while (!condition())
                {
                    await Task.Delay(conditionCheckingIntervalMilliseconds);
                }
            });

            var timeoutCheck = Task.Run(async () => { await Task.Delay(timeout ?? Timeout.InfiniteTimeSpan); });

            var completedTask = await Task.WhenAny(conditionCheck, timeoutCheck);
            return (completedTask != timeoutCheck);
        }
    }
}
