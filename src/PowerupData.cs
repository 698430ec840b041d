/*
 * Asset that describes a powerup by name and type, with a thumbnail that depends on whether the
 * current user has unlocked that type.
 */
using UnityEngine;

public class PowerupData : ScriptableObject, ISerializationCallbackReceiver
{
    [SerializeField]
    private string _name;
    [SerializeField]
    private User.Profile.PowerupType _type;

    [SerializeField, ReadOnly]
    private string _activeThumbnailPath;
    [SerializeField, ReadOnly]
    private string _inactiveThumbnailPath;

    [SerializeField]
    private Texture2D _thumbnailActive;
    [SerializeField]
    private Texture2D _thumbnailInactive;

    public bool HasUnlocked
    {
        get { return App.User.HasUnlockedPowerup(_type); }
    }

    public Texture2D Thumbnail
    {
        get 
        { 
            // Loads from Resources on every access using the stored path, so each path must point
            // under a Resources folder; a missing asset gives null.
            return HasUnlocked ? Resources.Load(_activeThumbnailPath) as Texture2D : Resources.Load(_inactiveThumbnailPath) as Texture2D; 
        }
    }

    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {
    }
}
