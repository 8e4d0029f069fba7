/*
 * Offers a blocking wait over a batch of tasks and asynchronous retry of an operation that fails
 * with a chosen exception type. Every retry overload funnels into the loop that takes a delay
 * function. The plain-Task form wraps the operation to return 0, and the array form turns the
 * delay table into that function through IncreasingDelay.
 */
namespace Gartenia.Util.Tasks
{
    public class TaskBatchExecuter
    {
        public static readonly TimeSpan[] DefaultDelayPerAttempt = [
            TimeSpan.FromSeconds(1),
            TimeSpan.FromSeconds(2),
            TimeSpan.FromSeconds(5),
            TimeSpan.FromSeconds(10),
            TimeSpan.FromSeconds(30),
        ];

        public virtual void WaitForTaskListToComplete(List<Task> tasks, int minCountOfTasksBeforeBlockingWait = 0)
        {
            // With threshold 10 and 9 tasks this returns at once, while the default 0 always
            // waits. If any task faults, WaitAll throws an AggregateException before the list is
            // cleared.
            if (tasks.Count >= minCountOfTasksBeforeBlockingWait)
            {
                Task.WaitAll(tasks.ToArray());
                tasks.Clear();
            }
        }

        public static Task RetryOnExceptionAsync<TException>(int maxAttempts, Func<Task> operation, TimeSpan[] delayPerAttempt) where TException : Exception
        {
            return RetryOnExceptionAsync<int, TException>(maxAttempts, async () =>
            {
                await operation();
                return 0;
            }, delayPerAttempt);
        }

        public static Task<TResult> RetryOnExceptionAsync<TResult, TException>(int maxAttempts, Func<Task<TResult>> operation, TimeSpan[] delayPerAttempt) where TException : Exception
        {
            return RetryOnExceptionAsync<TResult, TException>(maxAttempts, (failedAttempts) => CreateDelayForException(IncreasingDelay(failedAttempts, delayPerAttempt)), operation);
        }

        public static async Task<TResult> RetryOnExceptionAsync<TResult, TException>(int maxAttempts, Func<int, Task> delay, Func<Task<TResult>> operation) where TException : Exception
        {
            var failedAttempts = 0;
            while (true)
            {
                try
                {
                    return await operation();
                }
                catch (TException)
                {
                    failedAttempts += 1;
                    // With maxAttempts 3 the operation runs at most three times, and 1 or less
                    // means a single try. Exceptions of other types leave the loop at once.
                    if (failedAttempts >= maxAttempts)
                    {
                        throw;
                    }
                    await delay(failedAttempts);
                }
            }
        }

        private static Task CreateDelayForException(TimeSpan delay)
        {
            return Task.Delay(delay);
        }

        private static TimeSpan IncreasingDelay(int failedAttempts, TimeSpan[] delayPerAttempt)
        {
            if (delayPerAttempt.Length == 0)
            {
                return TimeSpan.Zero;
            }

            // The first delay call passes failedAttempts 1. With DefaultDelayPerAttempt the waits
            // are therefore 2, 5, 10 and 30 s, then 30 s for each later failure.
            if (failedAttempts < delayPerAttempt.Length)
            {
                return delayPerAttempt[failedAttempts];
            }

            return delayPerAttempt.Last();
        }
    }
}
