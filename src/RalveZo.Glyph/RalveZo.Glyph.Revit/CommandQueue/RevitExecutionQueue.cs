/*
 * Runs work on Revit's API thread through one ExternalEvent. Each job is an enumerator of
 * ThreadRouter values, and the value it last yielded decides where its next segment runs: on the
 * Revit thread, on it followed by returning control to Revit, or on a thread-pool thread. Enqueue
 * adds jobs to a concurrent queue and raises the event. Execute drains the queue one segment per
 * job, re-queuing unfinished jobs. The EnqueueWait overloads block the caller through JobNotifier
 * under a Guid, and they run the work inline when called on the Revit thread.
 */
#nullable enable
using Autodesk.Revit.UI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

// ReSharper disable once CheckNamespace
namespace RalveZo.Revit.CommandQueue;

public class RevitExecutionQueue : IExternalEventHandler
{
    /// <summary>
    /// The private constructor runs once through this initializer and creates the ExternalEvent
    /// with this instance as its handler.
    /// </summary>
    private static RevitExecutionQueue instance = new RevitExecutionQueue();

    private static ConcurrentQueue<IEnumerator<ThreadRouter>> ExecutionQueue { get; } = new();

    public static ExternalEvent ExternalEvent { get; private set; }

    private RevitExecutionQueue()
    {
        ExternalEvent = ExternalEvent.Create(this);
    }

    #region Job Queueing

    private static IEnumerable<ThreadRouter> ProcessAndRelease(Guid id, IEnumerable<ThreadRouter> threadRouters)
    {
        using (IEnumerator<ThreadRouter> enm = threadRouters.GetEnumerator())
        {
            bool cont = false;
            do
            {
                try
                {
                    // The yield stays outside the try because C# forbids yield return inside a try
                    // that has a catch. A throwing step reports its exception under id and ends
                    // the job without calling NotifyReturn.
                    cont = enm.MoveNext();
                }
                catch (Exception e)
                {
                    JobNotifier.NotifyException(id, e);
                    yield break;
                }

                yield return enm.Current;
            } while (cont);
            // After the inner job ends, its last value is yielded once more, and the step after
            // that one notifies.
            JobNotifier.NotifyReturn(id);
        }
    }

    public static void EnqueueWait(IEnumerable<Action> jobs, ThreadRouter onThread = ThreadRouter.Main)
    {
        // Waiting on the Revit thread would block the only thread that drains the queue, so the
        // jobs run inline and onThread is ignored.
        if (RevitThreadId == Thread.CurrentThread.ManagedThreadId)
        {
            foreach (Action jb in jobs) jb();
            return;
        }

        Guid id = Guid.NewGuid();
        Action[] jbs = jobs.ToArray();
        // An empty list returns without waiting, since no job would ever notify id.
        if (jbs.Length == 0) return;
        bool[] done = new bool[jbs.Length];
        for (int i = 0; i < jbs.Length; i++) done[i] = false;

        for (int i = 0; i < jbs.Length; i++)
        {
            // A for loop shares one variable across iterations, so without this copy every closure
            // would read the final value of i.
            int index = i;
            Enqueue(() =>
            {
                try
                {
                    jbs[index]();
                }
                finally
                {
                    // The finally marks the job done even when it throws. The lock ensures only
                    // the job that completes the set calls NotifyReturn; for example, with 3 jobs,
                    // only the third to finish sees all flags true.
                    lock (done)
                    {
                        done[index] = true;
                        if (done.All(d => d))
                        {
                            JobNotifier.NotifyReturn(id);
                        }
                    }
                }
            }, onThread);
        }

        JobNotifier.WaitOnReturn(id);
    }

    public static T EnqueueWait<T>(Func<T> job)
    {
        // ret is written by the queued job before NotifyReturn and is read only after the wait
        // returns.
        T ret = default;
        EnqueueWait(() => { ret = job(); });
        return ret;
    }

    public static void EnqueueWait(Action job)
    {
        if (RevitThreadId == Thread.CurrentThread.ManagedThreadId)
        {
            job();
            return;
        }

        Guid id = Guid.NewGuid();
        Enqueue(() =>
        {
            try
            {
                job();
                JobNotifier.NotifyReturn(id);
            }
            catch (Exception ex)
            {
                JobNotifier.NotifyException(id, ex);
            }
        });
        JobNotifier.WaitOnReturn(id);
    }

    /// <summary>
    /// The caller supplies id, so other threads can also wait on it through JobNotifier.
    /// </summary>
    public static void EnqueueWait(Guid id, MethodInfo job, object invokeObject, params object[] invokeParams)
    {
        if (RevitThreadId == Thread.CurrentThread.ManagedThreadId)
        {
            object result = job.Invoke(invokeObject, invokeParams);
            // On the Revit thread, a step sequence is iterated to its end right here, and its
            // routing values are ignored.
            if (result is IEnumerable<ThreadRouter> steps) foreach (ThreadRouter _ in steps) { }
            else if (result is Action action) action();
            return;
        }

        // Only an exact declared return type of IEnumerable<ThreadRouter> or Action gets special
        // handling. Any other method is invoked inside the job, and its return value goes to the
        // waiters on id.
        if (job.ReturnType == typeof(IEnumerable<ThreadRouter>))
        {
            // Invoking an iterator method here only creates the enumerator; its body runs later as
            // Execute advances it.
            Enqueue(ProcessAndRelease(id, (IEnumerable<ThreadRouter>) job.Invoke(invokeObject, invokeParams)));
        }
        else if (job.ReturnType == typeof(Action))
        {
            Enqueue(() =>
            {
                try
                {
                    ((Action) job.Invoke(invokeObject, invokeParams))();
                    JobNotifier.NotifyReturn(id);
                }
                catch (Exception ex)
                {
                    JobNotifier.NotifyException(id, ex);
                }
            });
        }
        else
        {
            Enqueue(() =>
            {
                try
                {
                    object ret = job.Invoke(invokeObject, invokeParams);
                    JobNotifier.NotifyReturn(id, ret);
                }
                catch (Exception ex)
                {
                    JobNotifier.NotifyException(id, ex);
                }
            });
        }

        JobNotifier.WaitOnReturn(id);
    }

    /// <summary>
    /// Queues without waiting or notifying. An Action-returning method runs now on the calling
    /// thread, and only the delegate it returns is queued.
    /// </summary>
    public static void Enqueue(MethodInfo job, object invokeObject, params object[] invokeParams)
    {
        if (job.ReturnType == typeof(IEnumerable<ThreadRouter>))
        {
            Enqueue((IEnumerable<ThreadRouter>) job.Invoke(invokeObject, invokeParams));
        }
        else if (job.ReturnType == typeof(Action))
        {
            Enqueue((Action) job.Invoke(invokeObject, invokeParams));
        }
        else
        {
            Enqueue(() => job.Invoke(invokeObject, invokeParams));
        }
    }

    public static void Enqueue(Action job, ThreadRouter onThread = ThreadRouter.Main)
    {
        Enqueue(ActionWrapper(job, onThread));
    }

    /// <summary>
    /// Execute's first advance stops at the yield of onThread without running anything and
    /// re-queues the job. The next dequeue sees onThread, and its advance runs job on that thread.
    /// </summary>
    private static IEnumerable<ThreadRouter> ActionWrapper(Action job, ThreadRouter onThread = ThreadRouter.Main)
    {
        yield return onThread;
        job();
    }

    public static void Enqueue(IEnumerable<ThreadRouter> job)
    {
        Enqueue(job.GetEnumerator());
    }

    public static void Enqueue(IEnumerator<ThreadRouter> job)
    {
        ExecutionQueue.Enqueue(job);
        Process();
    }

    #endregion

    public static void Process()
    {
        ExternalEvent.Raise();
    }

    /// <summary>
    /// Set at the start of each Execute pass, and it holds 0 until the first pass.
    /// </summary>
    private static int RevitThreadId { get; set; }

    public void Execute(UIApplication app)
    {
        RevitThreadId = Thread.CurrentThread.ManagedThreadId;
        while (ExecutionQueue.TryDequeue(out IEnumerator<ThreadRouter>? jobState))
        {
            // A job not yet started reports its enumerator's value from before the first MoveNext.
            switch (jobState.Current)
            {
                // The next segment runs here, then this pass ends so Revit regains control.
                // Remaining jobs wait for the Process call queued on the thread pool.
                case ThreadRouter.MainRelease:
                    if (jobState.MoveNext())
                    {
                        ExecutionQueue.Enqueue(jobState);
                    }
                    ThreadPool.QueueUserWorkItem(_ => { Process(); });
                    return;
                // Unfinished jobs go to the back of the queue, so Main jobs interleave and the
                // loop runs until the queue empties or a MainRelease job is reached.
                case ThreadRouter.Main:
                    if (jobState.MoveNext())
                        ExecutionQueue.Enqueue(jobState);
                    break;
                // The segment runs on a pool thread. An unfinished job is re-queued and the event
                // raised again, since this pass may already have ended.
                case ThreadRouter.Secondary:
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        try
                        {
                            if (jobState.MoveNext())
                            {
                                ExecutionQueue.Enqueue(jobState);
                                Process();
                            }
                        }
                        catch (Exception)
                        {
                            // The exception is swallowed, and the job is disposed, which runs its
                            // pending finally blocks, and is never re-queued.
                            jobState.Dispose();
                        }
                    });
                    break;
            }
        }
    }

    public string GetName()
    {
        return nameof(RevitExecutionQueue);
    }
}
