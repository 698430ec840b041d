/*
 * Lottery reward asset that unlocks the flares powerup on the user profile; it counts as available
 * once that powerup is already unlocked, and shows a localized name.
 */
using User;

using UnityEngine;


[CreateAssetMenu(fileName="FlaresPowerupLotteryRewardData", menuName="Lottery - Reward/Powerups/Flares")]
public class FlaresPowerupLotteryRewardData : 
    LotteryRewardData, ISerializationCallbackReceiver
{
    #region Fields (1) 

    [SerializeField, ReadOnly]
    private string _thumbnailPath;
    
    #endregion Fields 

    #region Properties (2) 

    public override Texture2D Thumbnail 
    {
        // Loads from Resources on every access and yields null when nothing is found at the path
        // or the asset is not a Texture2D.
        get { return Resources.Load(_thumbnailPath) as Texture2D; }
    }

    public override string Name 
    {
        get {
            return Localization.Get("FlaresPowerupName"); 
        }
    }
    #endregion Properties 

    #region Methods (4) 

    // Public Methods (4) 

    public override void Award()
    {
        App.User.SetUnlockedPowerup(
            Profile.PowerupType.FLARES, true);
    }

    public override bool IsAvailable()
    {
        return App.User.HasUnlockedPowerup(
            Profile.PowerupType.FLARES);
    }

    public void OnBeforeSerialize() {}
    public void OnAfterDeserialize() {}

    #endregion Methods 
}
