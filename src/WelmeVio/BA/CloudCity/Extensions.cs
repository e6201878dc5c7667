using System;
using System.Threading.Tasks;

namespace WelmeVio.BA.CloudCity
{
    /// <summary>
    /// Task extensions.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Allows you to specify a timeout on any task.
        /// </summary>
        /// <typeparam name="TResult">The task's result type.</typeparam>
        /// <param name="task">Task.</param>
        /// <param name="timeout">Time to wait before giving up.</param>
        /// <param name="timeoutMessage">Message explaining why it timed out.</param>
        public static async Task<TResult> WithTimeout<TResult>(this Task<TResult> task, TimeSpan timeout, string timeoutMessage)
        {
            // Task.Delay throws for a negative timeout other than infinite.
            var completedTask = await Task.WhenAny(task, Task.Delay(timeout));

            if (completedTask == task)
            {
                // Awaiting rethrows the task's own exception. Reading Result instead would wrap it
                // in an AggregateException.
                return await task;
            }

            // The original task is neither cancelled nor observed here, so it keeps running after
            // the timeout.
            throw new TimeoutException(timeoutMessage);
        }
    }
}
