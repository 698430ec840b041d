/*
 * A lottery reward that unlocks the smoke powerup: Award sets the unlock flag, IsAvailable returns
 * that flag, and the thumbnail and localized name are looked up on every read.
 */
using UnityEngine;

public class SmokePowerupLotteryRewardData : LotteryRewardData, ISerializationCallbackReceiver
{
    [ReadOnlyAttribute]
    [SerializeField]
    private string _thumbnailPath;

    public override Texture2D Thumbnail
    {
        // Resources.Load returns null for a missing path, so Thumbnail is then null.
        get { return Resources.Load(_thumbnailPath) as Texture2D; }
    }

    public override string Name
    {
        get { return Localization.Get("SmokePowerupName"); }
    }

    public override void Award()
    {
        App.User.SetUnlockedPowerup(User.Profile.PowerupType.SMOKE, true);
    }

    public override bool IsAvailable()
    {
        return App.User.HasUnlockedPowerup(User.Profile.PowerupType.SMOKE);
    }

    public void OnBeforeSerialize() { }

    public void OnAfterDeserialize() { }
}
