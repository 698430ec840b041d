/*
 * One-shot latch: ResultEvent fires the first time CheckCondition receives true, and not again
 * until Reset clears Activated.
 */
using System;

public class TriggerHelper
{
    public Action ResultEvent;

    public bool Activated
    {
        get;
        private set;
    }

    public void CheckCondition(bool condition)
    {
        if (!Activated & condition)
        {
            Activated = true;
            if(ResultEvent != null)
            {
                ResultEvent();
            }
        }
    }

    public void Reset()
    {
        Activated = false;
    }
}
