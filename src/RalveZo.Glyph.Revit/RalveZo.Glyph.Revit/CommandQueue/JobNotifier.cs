/*
 * Hands a job's result or exception from the thread that finishes it to the threads waiting on its
 * Guid. A waiter registers its own semaphore under the id in BlockWaits and blocks. A notifier
 * fills in every waiter's entry for that id and releases them. If no one is waiting yet, the
 * outcome is parked in EarlyReturns, and the next waiter takes it and returns without blocking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace RalveZo.Revit.CommandQueue;

public class JobNotifier
{
    /// <summary>
    /// Each job id maps to one entry per waiting caller: the caller's semaphore, the result and the
    /// exception.
    /// </summary>
    public static Dictionary<Guid, List<Tuple<Semaphore, object, Exception>>> BlockWaits { get; } = [];

    // a job that ends before its caller waits on it leaves its return here, for WaitOnReturn to take
    private static Dictionary<Guid, Tuple<object, Exception>> EarlyReturns { get; } = [];

    public static void NotifyReturn(Guid id)
    {
        NotifyReturn(id, null);
    }

    public static void NotifyReturn(Guid id, object retVal)
    {
        List<Tuple<Semaphore, object, Exception>> tuple;

        lock (BlockWaits)
        {
            if (BlockWaits.TryGetValue(id, out tuple))
            {
                // Tuples are immutable, so each entry is rebuilt around the same semaphore, and
                // the waiter later finds it by that semaphore.
                tuple = tuple.Select(x => new Tuple<Semaphore, object, Exception>(x.Item1, retVal, null)).ToList();
                BlockWaits[id] = tuple;
            }
            else
                EarlyReturns[id] = new Tuple<object, Exception>(retVal, null);
        }

        // Semaphores are released after the lock is left, and the woken waiter takes the lock
        // again to read its updated entry.
        if (tuple != null)
            foreach (Tuple<Semaphore, object, Exception> semaphore in tuple)
                semaphore.Item1.Release();
    }

    public static void NotifyException(Guid id, Exception excep)
    {
        List<Tuple<Semaphore, object, Exception>> tuple;
        lock (BlockWaits)
        {
            if (BlockWaits.TryGetValue(id, out tuple))
            {
                tuple = tuple.Select(x => new Tuple<Semaphore, object, Exception>(x.Item1, null, excep)).ToList();
                BlockWaits[id] = tuple;
            }
            else
                EarlyReturns[id] = new Tuple<object, Exception>(null, excep);
        }

        if (tuple != null)
            foreach (Tuple<Semaphore, object, Exception> semaphore in tuple)
                semaphore.Item1.Release();
    }

    public static T WaitOnReturn<T>(Guid id)
    {
        object ret = WaitOnReturn(id);
        return (T) ret;
    }

    public static object WaitOnReturn(Guid id)
    {
        // With a count of 0 and a maximum of 1, WaitOne blocks until a single Release.
        Tuple<Semaphore, object, Exception> retVal =
            new Tuple<Semaphore, object, Exception>(new Semaphore(0, 1), null, null);
        lock (BlockWaits)
        {
            // Only this caller receives a parked outcome: it is removed and the semaphore is
            // released in advance, so WaitOne returns at once.
            if (EarlyReturns.TryGetValue(id, out Tuple<object, Exception> early))
            {
                EarlyReturns.Remove(id);
                retVal = new Tuple<Semaphore, object, Exception>(retVal.Item1, early.Item1, early.Item2);
                retVal.Item1.Release();
            }
            // The entry is registered even when it is already released, because the code after the
            // wait reads it back from BlockWaits.
            if (BlockWaits.TryGetValue(id, out List<Tuple<Semaphore, object, Exception>> semaphore))
            {
                semaphore.Add(retVal);
                BlockWaits[id] = semaphore;
            }
            else
            {
                semaphore = [retVal];
                BlockWaits.Add(id, semaphore);
            }
        }

        retVal.Item1.WaitOne();
        lock (BlockWaits)
        {
            List<Tuple<Semaphore, object, Exception>> waits = BlockWaits[id];
            // The match is by semaphore reference because a notifier may have replaced this
            // caller's tuple.
            retVal = waits.Single(x => ReferenceEquals(x.Item1, retVal.Item1));
            waits.Remove(retVal);
            // Once the last waiter removes the key, a later notify for this id goes to
            // EarlyReturns.
            if (waits.Count == 0)
                BlockWaits.Remove(id);
        }
        retVal.Item1.Dispose();
        if (retVal.Item3 != null)
            throw retVal.Item3;
        return retVal.Item2;
    }
}
