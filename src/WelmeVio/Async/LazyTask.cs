using System;
using System.Threading.Tasks;

namespace WelmeVio.Async
{
    /// <summary>
    /// Class LazyTask wraps Task with Lazy to a awaitable class with deferred execution.
    /// </summary>
    /// <typeparam name="T">Underlying value returned from a Task</typeparam>
    public class LazyTask<T> : Lazy<Task<T>>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LazyTask{T}" /> class.
        /// </summary>
        /// <param name="f">The function to create the underlying Task for the LazyTask.</param>
        public LazyTask(Func<Task<T>> f)
            : base(async () => await f())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LazyTask{T}" /> class.
        /// </summary>
        /// <param name="f">The function to invoke within a Task.Run to create the underlying Task for the LazyTask.</param>
        public LazyTask(Func<T> f)
            : base(() => Task.Run(f))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LazyTask{T}" /> class.
        /// </summary>
        /// <param name="t">A Task instance.</param>
        public LazyTask(Task<T> t)
            : base(() => t)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LazyTask{T}" /> class.
        /// </summary>
        /// <param name="t">A value.</param>
        public LazyTask(T t)
            : base(() => Task.FromResult(t))
        {
        }

        /// <summary>
        /// Gets the awaiter.
        /// </summary>
        /// <returns>TaskAwaiter&lt;T&gt;.</returns>
        public System.Runtime.CompilerServices.TaskAwaiter<T> GetAwaiter()
        {
            // Reading Value runs the factory on first use. Lazy's default mode runs it once, so
            // all awaiters share one task. For the Func<Task<T>> constructor, the async wrapper
            // puts a synchronous throw from f into the task.
            return Value.GetAwaiter();
        }

        /// <summary>
        /// Gets the value that was fetched asynchronously on construction.
        /// </summary>
        public T Result
        {
            get
            {
                // Blocks the calling thread until the task finishes and wraps a failure in
                // AggregateException.
                return Value.Result;
            }
        }
    }
}
