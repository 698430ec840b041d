/*
 * Each thread gets its own System.Random, created on that thread's first use.
 */
using System;
using System.Threading;

/// <summary>
/// One System.Random per thread.
/// </summary>
public static class ThreadSafeRandom
{
    [ThreadStatic]
    private static Random _local;

    public static Random ThisThreadsRandom
    {
        // unchecked lets the seed product wrap around instead of throwing on overflow.
        get { return _local ?? (_local = new Random(unchecked(Environment.TickCount * 31 + Thread.CurrentThread.ManagedThreadId))); }
    }
}
