/*
 * Extension helpers over the Task Parallel Library: they start delegates on the default task
 * factory, return deferred accessors or MVars that receive a result, gather results from arrays of
 * tasks, and add LINQ-style Select and SelectMany so tasks can be chained in query syntax. The
 * continuation helpers call rethrowTaskException first, so a faulted antecedent throws its first
 * flattened inner exception instead of going on to read Result. Lift and OrElse are built on
 * SelectMany, which chains through Unwrap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelmeVio.Custom;

namespace WelmeVio.Functional.Async
{
  public static class Async
  {
    //start a task using the task factory
    public static Task<T> Start<T>(this Func<T> f)
    {
      return Task<T>.Factory.StartNew(f);
    }

    public static Task Start(this Action f)
    {
      return Task.Factory.StartNew(f);
    }

    public static Func<T> InvokeAsync<T>(this Func<T> f)
    {
      var t = Start(f);
      // The task starts right away; calling the returned function blocks until it ends, and a
      // fault surfaces as AggregateException from Result.
      return () => t.Result;
    }

    public static Action InvokeAsync(this Action f)
    {
      var t = Start(f);
      return () => t.Wait();
    }

    //just fire and forget
    public static void InvokeAsync_<T>(this Func<T> f)
    {
      Start(f);
    }

    public static void InvokeAsync_(this Action f)
    {
      Start(f);
    }

    //return an MVar, initially empty, to hold the result of a computation

    private static Action runWithMVar<T>(Func<T> f, MVar<Either<Exception, T>> v)
    {
      // Puts the Either returned by Catch, so the outcome reaches the MVar as a value rather than
      // only faulting the fire-and-forget task.
      return () => v.Put(f.Catch());
    }

    private static Action runWithMVar(Action f, MVar<Maybe<Exception>> v)
    {
      return () => v.Put(f.Catch());
    }

    public static MVar<Either<Exception, T>> InvokeAsyncMVar<T>(this Func<T> f)
    {
      // Returned while still empty; the caller takes from it once the background run has put the
      // outcome.
      var r = new MVar<Either<Exception, T>>();
      runWithMVar(f, r).InvokeAsync_();
      return r;
    }

    public static MVar<Maybe<Exception>> InvokeAsyncMVar(this Action f)
    {
      var r = new MVar<Maybe<Exception>>();
      runWithMVar(f, r).InvokeAsync_();
      return r;
    }


    //some functions to work with lists of tasks

    public static IEnumerable<T> GetAllResults<T>(this Task<T>[] tasks)
    {
      Task.WaitAll(tasks);
      return tasks.Select(t => t.Result);
    }

    public static IEnumerable<T> GetAllSuccessfulResults<T>(this Task<T>[] tasks)
    {
      var r = new List<T>();
      // Reading each Result waits for that task; a faulted or cancelled task throws
      // AggregateException and is skipped, and the other results keep their order.
      foreach (var t in tasks)
      {
        try
        {
          r.Add(t.Result);
        }
        catch (AggregateException)
        {
        }
      }
      return r;
    }

    public static T IgnoreExceptions<T>(this T task) where T : Task
    {
      // Reading Exception marks the fault as observed. The continuation runs only on faults, and
      // the original task, not the continuation, is returned.
      task.ContinueWith(c => { var _ = c.Exception; }, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
      return task;
    }

    public static Task<T> HandleExceptions<T>(this Task<T> task, Func<Exception,bool> handler)
    {
      // The handler returns true for the exceptions it accepts; Handle rethrows the rest inside a
      // new AggregateException.
      return task.ContinueWith(t => { if (t.Exception != null) t.Exception.Handle(handler); return t.Result; });
    }


    //create an already-completed task
    public static Task<T> ToTask<T>(T x)
    {
      // RunSynchronously runs the body on this thread, so the task is already complete when
      // returned.
      var r = new Task<T>(() => x);
      r.RunSynchronously();
      return r;
    }

    //create an already-completed empty task
    public static Task EmptyTask
    {
      get
      {
        // Builds a new completed task on every get.
        var r = new Task(() => { });
        r.RunSynchronously();
        return r;
      }
    }

    //create a task that will complete in future
    public static Task TaskDelay(TimeSpan delay)
    {
      var tcs = new TaskCompletionSource<object>();
      // AutoReset is false, so the timer fires once and TrySetResult completes the task on the
      // timer's callback thread.
      var tmr = new System.Timers.Timer();
      tmr.Elapsed += (object obj, System.Timers.ElapsedEventArgs args) => tcs.TrySetResult(null);
      tmr.Interval = delay.TotalMilliseconds;
      tmr.AutoReset = false;
      tmr.Start();
      return tcs.Task;
    }

    //synchronously wait in current thread
    public static void TaskSleep(TimeSpan delay)
    {
      TaskDelay(delay).Wait();
    }

    private static void rethrowTaskException(Task t)
    {
      // Flatten unrolls nested AggregateExceptions, and only the first inner exception is thrown.
      if (t.Exception != null) throw t.Exception.Flatten().InnerException;
    }

    public static Task<U> Select<T, U>(this Task<T> task, Func<T, U> f)
    {
      return task.ContinueWith(t => { rethrowTaskException(t); return f.Invoke(t.Result); });
    }

    public static Task<U> SelectMany<T, U>(this Task<T> task, Func<T, Task<U>> f)
    {
      return task.Select(f).Concat();
    }

    public static Task<V> SelectMany<T, U, V>(this Task<T> task, Func<T, Task<U>> f, Func<T, U, V> g)
    {
      return task.SelectMany(t => f(t).Select(u => g(t, u)));
    }

    public static Task Then(this Task task, Action f)
    {
      // Unlike the other continuations here, this one also turns cancellation into
      // TaskCanceledException before it runs f.
      return task.ContinueWith(t => { rethrowTaskException(t); if (t.IsCanceled) throw new TaskCanceledException(t); f(); });
    }

    public static Task Then<T>(this Task<T> task, Action<T> f)
    {
      return task.ContinueWith(t => { rethrowTaskException(t); f(t.Result); });
    }


    //some lifting functions to lift monads
    public static Task<T> Concat<T>(this Task<Task<T>> tt)
    {
      return tt.Unwrap();
    }

    public static Task<IEnumerable<T>> Combine<T>(this IEnumerable<Task<T>> tasks)
    {
      // WaitAll blocks a pool thread until every task ends; a fault in any of them faults the
      // combined task.
      return Task.Factory.StartNew(() => tasks.ToArray().GetAllResults());
    }

    public static Task<IEnumerable<T>> CombineSuccessful<T>(this IEnumerable<Task<T>> tasks)
    {
      return Task.Factory.StartNew(() => tasks.ToArray().GetAllSuccessfulResults());
    }

    public static Task<U> Lift<T, U>(this Func<T, U> f, Task<T> t1)
    {
      return t1.Select(f);
    }

    public static Task<V> Lift<T, U, V>(this Func<T, U, V> f, Task<T> t1, Task<U> t2)
    {
      return t1.SelectMany(t => t2, (t, u) => f(t, u));
    }

    public static Task<W> Lift<T, U, V, W>(this Func<T, U, V, W> f, Task<T> t1, Task<U> t2, Task<V> t3)
    {
      // Anonymous objects carry the earlier results down the chain, and the tasks are joined in
      // the order t1, t2, t3.
      return t1.SelectMany(t => t2, (t, u) => new { t, u }).SelectMany(a => t3, (a, v) => f(a.t, a.u, v));
    }

    public static Task<X> Lift<T, U, V, W, X>(this Func<T, U, V, W, X> f, Task<T> t1, Task<U> t2, Task<V> t3, Task<W> t4)
    {
      return t1.SelectMany(t => t2, (t, u) => new { t, u }).SelectMany(a => t3, (a, v) => new { a, v }).SelectMany(a => t4, (a, w) => f(a.a.t, a.a.u, a.v, w));
    }


    //some utility extensions

    public static Task<T> OrElse<T>(this Task<Maybe<T>> t, Func<Task<T>> f) where T : class
    {
      // m.Select(ToTask) gives a Maybe of a completed task. f() is evaluated as an argument before
      // | runs, so the fallback task is created even when the Maybe holds a value.
      return t.SelectMany(m => (m.Select(ToTask) | f()));
    }

  }
}
