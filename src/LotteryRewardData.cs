/*
 * Base reward type whose defaults mean no thumbnail, an empty name and never available; subclasses
 * override these, and the base Award only logs a warning.
 */
using UnityEngine;


public class LotteryRewardData : ScriptableObject
{
    public virtual Texture2D Thumbnail
    {
        get
        {
            return null;
        }
    }

    public virtual string Name
    {
        get
        {
            return string.Empty;
        }
    }

    public virtual bool IsAvailable()
    {
        return false;
    }

    public virtual void Award()
    {
        Debug.LogWarning("called the parent award function");
    }
}
