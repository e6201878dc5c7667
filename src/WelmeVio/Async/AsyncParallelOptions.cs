/*
 * Holds a cancellation token, a parallelism limit and a task queue size, with defaults of no
 * cancellation, 1024 and 2048.
 */
using System.Threading;

namespace WelmeVio.Async
{
    public class AsyncParallelOptions
    {
        public AsyncParallelOptions()
        {
            CancellationToken = System.Threading.CancellationToken.None;
            MaxDegreeOfParallelism = 1024;
            // This is computed once from the default, so later changes to MaxDegreeOfParallelism
            // leave it at 2048 unless it is set too.
            TasksQueueSize = 2 * MaxDegreeOfParallelism;
        }

        public CancellationToken CancellationToken { get; set; }
        public int MaxDegreeOfParallelism { get; set; }
        public int TasksQueueSize { get; set; }
    }
}
