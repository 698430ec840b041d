/*
 * Runs callbacks at a given number of milliseconds after startup, once or repeatedly. The public
 * AddTimer overloads wrap the handler and its arguments in a timer data object, GetTimerData gives
 * it a new id and a due time, and the private AddTimer puts it in the shared queue keyed by id
 * with NextTick as priority. Tick has to be called regularly; it runs every entry that is due, and
 * puts repeating ones back in the queue with a later due time. Tick assumes Peek returns the entry
 * due soonest. Reset empties the queue and starts ids again from 1.
 */
using System;
using UnityEngine;

/// <summary>
/// TimerScheduler.
/// </summary>
public class TimerScheduler
{
	#region Variables
    /// <summary>
    /// Pre-incremented in GetTimerData, so the first id is 1; Reset sets it back to 0, so ids
    /// handed out before a Reset can be handed out again.
    /// </summary>
    private static uint nextTimerId;
    private static readonly object queueLock = new object();
    /// <summary>
    /// Milliseconds since startup, refreshed at the start of each Tick and compared with each
    /// entry's NextTick.
    /// </summary>
    private static uint tick;
    private static KeyedPriorityQueue<uint, AbsTimerData, ulong> queue = new KeyedPriorityQueue<uint, AbsTimerData, ulong>();
    #endregion

    #region Constructor
    static TimerScheduler()
    {
        tick = (uint)Mathf.FloorToInt(Time.realtimeSinceStartup * 1000.0f);
    }
	
    private TimerScheduler()
    {
    }
    #endregion

    #region Static methods
    /// <summary>
    /// Start is an extra delay in milliseconds. An Interval above 0 repeats every Interval
    /// milliseconds, and 0 or less fires once. The returned id is the key that RemoveTimer takes.
    /// </summary>
    public static uint AddTimer(uint Start, int Interval, Action Handler)
    {
        TimerData data = GetTimerData<TimerData>(new TimerData(), Start, Interval);
        data.Action = Handler;        
        return AddTimer(data);
    }

    public static uint AddTimer<T>(uint Start, int Interval, Action<T> Handler, T Arg1)
    {
        TimerData<T> data = GetTimerData<TimerData<T>>(new TimerData<T>(), Start, Interval);
        data.Action = Handler;
        data.Arg1 = Arg1;
        return AddTimer(data);
    }

    public static uint AddTimer<T, U>(uint Start, int Interval, Action<T, U> Handler, T Arg1, U Arg2)
    {
        TimerData<T, U> data = GetTimerData<TimerData<T, U>>(new TimerData<T, U>(), Start, Interval);
        data.Action = Handler;
        data.Arg1 = Arg1;
        data.Arg2 = Arg2;
        return AddTimer(data);
    }

    public static uint AddTimer<T, U, V>(uint Start, int Interval, Action<T, U, V> Handler, T Arg1, U Arg2, V Arg3)
    {
        TimerData<T, U, V> data = GetTimerData<TimerData<T, U, V>>(new TimerData<T, U, V>(), Start, Interval);
        data.Action = Handler;
        data.Arg1 = Arg1;
        data.Arg2 = Arg2;
        data.Arg3 = Arg3;
        return AddTimer(data);
    }

    public static void RemoveTimer(uint TimerId)
    {
        lock (queueLock)
        {
            queue.Remove(TimerId);
        }
    }

    public static void Tick()
    {
        tick = (uint)Mathf.FloorToInt(Time.realtimeSinceStartup * 1000.0f);

        while (queue.Count != 0)
        {
            AbsTimerData data = null;
            lock (queueLock)
            {
                data = queue.Peek();
            }

            // Stops at the first entry that is not yet due, because every entry behind it in
            // priority order is due no earlier.
            if (tick < data.NextTick)
            {
                break;
            }

            lock (queueLock)
            {
                queue.Dequeue();
            }

            if (data.Interval > 0)
            {
                // Advances from the scheduled time, not from now, so a late Tick catches up inside
                // the same loop. For example, with Interval 100, NextTick 1000 and tick 1250, the
                // new NextTick is 1100, which is still due, so the timer fires again for 1100,
                // 1200 and 1300.
                data.NextTick += (uint)data.Interval;
                lock (queueLock)
                {
                    // Re-enqueued before the handler runs, so a handler that calls RemoveTimer
                    // with its own id stops the repeat.
                    queue.Enqueue(data.TimerId, data, data.NextTick);
                }

                data.DoAction();
            }
            else
            {
                // A one-shot entry is already out of the queue here, so its id no longer matches
                // anything in it.
                data.DoAction();
            }
        }
    }

    public static void Reset()
    {
        tick = (uint)Mathf.FloorToInt(Time.realtimeSinceStartup * 1000.0f);
        nextTimerId = 0;

        lock (queueLock)
        {
            while (queue.Count != 0)
            {
                queue.Dequeue();
            }
        }
    }
	private static uint AddTimer(AbsTimerData Data)
    {
        lock (queueLock)
        {
            queue.Enqueue(Data.TimerId, Data, Data.NextTick);
        }
		
        return Data.TimerId;
    }

    private static T GetTimerData<T>(T Data, uint Start, int Interval) where T : AbsTimerData
    {
        Data.Interval = Interval;
        Data.TimerId = ++nextTimerId;
        // For example, at 2.5 s after startup with Start 200, this gives 2500 + 1 + 200 = 2701.
        // The +1 keeps even a Start of 0 from being due in the current millisecond.
        Data.NextTick = (uint)(Mathf.FloorToInt(Time.realtimeSinceStartup * 1000.0f) + 1 + Start);
        return Data;
    }
    #endregion
}
