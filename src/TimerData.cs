using System;

/// <summary>
/// A timer queued in TimerScheduler: its id, repeat interval in ms (0 or less: once) and the tick
/// in ms when it is due.
/// </summary>
public abstract class AbsTimerData
{
    public uint TimerId;
    public int Interval;
    public uint NextTick;

    public abstract void DoAction();
}

public class TimerData : AbsTimerData
{
    public Action Action;

    public override void DoAction()
    {
        Action();
    }
}

public class TimerData<T> : AbsTimerData
{
    public Action<T> Action;
    public T Arg1;

    public override void DoAction()
    {
        Action(Arg1);
    }
}

public class TimerData<T, U> : AbsTimerData
{
    public Action<T, U> Action;
    public T Arg1;
    public U Arg2;

    public override void DoAction()
    {
        Action(Arg1, Arg2);
    }
}

public class TimerData<T, U, V> : AbsTimerData
{
    public Action<T, U, V> Action;
    public T Arg1;
    public U Arg2;
    public V Arg3;

    public override void DoAction()
    {
        Action(Arg1, Arg2, Arg3);
    }
}
