/*
 * Holds one level's progress (completion, three star flags and an XP flag) as a ScriptableObject,
 * raises events around winning and failing, and writes and reads that progress through the
 * ISaveable Save and Load pair. Win changes state between its events, and Load restores the flags
 * from a SaveObject. OnDisable clears the runtime state and both provider delegates, which outside
 * code must assign before Region or Number is read.
 */
using UnityEngine;
using System;
using BRIBEVEL.Core;

public class LevelData : ScriptableObject , ISaveable, ISerializationCallbackReceiver
{

    public event Action Completed;
    public event Action WillWin;
    public event Action Won;
    public event Action Failed;

    [SerializeField]
    [ReadOnly]
    string _uniqueId;

    [SerializeField]
    [HideInInspector]
    string _sceneName;
    /// <summary>
    /// Delegates that map this level to its region and number; Region and Number call them
    /// directly, so reading either while its delegate is null throws.
    /// </summary>
    public Converter<LevelData, RegionData> RegionProvider;
    public Converter<LevelData, int> NumberProvider;


    public string SceneName { get { return _sceneName; } }
    public string UniqueId { get { return _uniqueId; } }

    public bool IsCompleted { get; private set; }
    public bool Star1IsCompleted { get; private set; }
    public bool Star2IsCompleted { get; private set; }
    public bool Star3IsCompleted { get; private set; }
    public bool xpAwarded {get;private set;}
    
    /// <summary>
    /// Counts each flag on its own, so stars 1 and 3 without star 2 give 2.
    /// </summary>
    public int NumberOfStars { get { return (Star1IsCompleted ? 1 : 0) + (Star2IsCompleted ? 1 : 0) + (Star3IsCompleted ? 1 : 0); } }

    public RegionData Region { get { return RegionProvider(this); } }
    public int Number { get { return NumberProvider(this); } }

    public virtual void Win(bool star1, bool star2, bool star3)
    {
        // WillWin fires before any state changes, so its handlers still see the previous
        // completion and stars.
        if (WillWin != null)
        { WillWin(); }

        var isCompleted = IsCompleted;
        IsCompleted = true;
        
        
        // Completed fires only on the first win, and before the stars are merged.
        if (!isCompleted && Completed != null)
        { Completed(); }

        // Stars are OR-merged: a later win with fewer stars never clears one earned earlier.
        Star1IsCompleted = star1 || Star1IsCompleted;
        Star2IsCompleted = star2 || Star2IsCompleted;
        Star3IsCompleted = star3 || Star3IsCompleted;
        xpAwarded = true;
        if (Won != null)
        { Won(); }

    }

    public virtual void Fail()
    {
        if (Failed != null)
        { Failed(); }
    }

    public SaveValue Save(SaveDocument document)
    {
        return new SaveObject()
        {
            { SaveTag.UniqueId, _uniqueId },
            { SaveTag.Completed, IsCompleted },
            { SaveTag.Star1, Star1IsCompleted },
            { SaveTag.Star2, Star2IsCompleted },
            { SaveTag.Star3, Star3IsCompleted },
            {SaveTag.xpAwarded,xpAwarded}
        };
    }

    enum SaveTag
    {
        UniqueId,
        Completed,
        Star1,
        Star2,
        Star3,
        xpAwarded,
        NumberOfStars,
    }

    public void Load(SaveValue saveValue, SaveDocument document)
    {
        var save = saveValue as SaveObject;
        if (save != null)
        {
            IsCompleted = (bool)save[SaveTag.Completed];

            Star1IsCompleted = (bool)save[SaveTag.Star1];
            Star2IsCompleted = (bool)save[SaveTag.Star2];
            Star3IsCompleted = (bool)save[SaveTag.Star3];
            // xpAwarded is applied only when the tag is present; otherwise the current value is
            // kept.
            if(save.Has(SaveTag.xpAwarded))
            {
                xpAwarded =   (bool) save[SaveTag.xpAwarded];
            }
            // NumberOfStars is read with a default of 0 and can only turn stars on, e.g. 2 sets
            // stars 1 and 2; Save never writes this tag, so for data written by Save nothing
            // changes here.
            switch ((int)save.Get(SaveTag.NumberOfStars, 0))
            {
            case 1:
            {
                Star1IsCompleted = true;
                break;
            }
            case 2:
            {
                Star1IsCompleted = true;
                Star2IsCompleted = true;
                break;
            }
            case 3:
            {
                Star1IsCompleted = true;
                Star2IsCompleted = true;
                Star3IsCompleted = true;
                break;
            }
            }
   

        }
    }

    public virtual void OnBeforeSerialize()
    {

    }

    public virtual void OnAfterDeserialize()
    {

    }

    protected virtual void OnDisable()
    {
        IsCompleted = false;
        Star1IsCompleted = false;
        Star2IsCompleted = false;
        Star3IsCompleted = false;
        RegionProvider = null;
        NumberProvider = null;
        xpAwarded = false;
    }
}
