/*
 * This lottery reward unlocks the drop powerup for the user. It reports itself available once that
 * powerup is unlocked, and loads its thumbnail from Resources by path.
 */
using UnityEngine;

public class DropPowerupLotteryRewardData : LotteryRewardData, ISerializationCallbackReceiver
{
  [SerializeField]
  [ReadOnlyAttribute]
  private string _thumbnailPath;

  /// <summary>
  /// Each read loads again and yields null if the path is not a Texture2D.
  /// </summary>
  public override Texture2D Thumbnail => Resources.Load(_thumbnailPath) as Texture2D;
  public override string Name => Localization.Get("DropPowerupName");

  public override void Award()
  {
    App.User.SetUnlockedPowerup(User.Profile.PowerupType.DROP, true);
  }

  public override bool IsAvailable()
  {
    return App.User.HasUnlockedPowerup(User.Profile.PowerupType.DROP);
  }

  /// <summary>
  /// Both callbacks are empty.
  /// </summary>
  public void OnBeforeSerialize()
  {
  }

  public void OnAfterDeserialize()
  {
  }
}
