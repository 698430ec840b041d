/*
 * Lottery reward that unlocks the water powerup. Its thumbnail comes from a Resources path and its
 * name from localization.
 */
using UnityEngine;

public class WaterPowerupLotteryRewardData : LotteryRewardData, ISerializationCallbackReceiver
{
	[SerializeField]
	[ReadOnly]
	private string _thumbnailPath;

	public override Texture2D Thumbnail
	{
		get
		{
			// Loads from Resources on each access, and returns null if the path holds no
			// Texture2D.
			return Resources.Load(_thumbnailPath) as Texture2D;
		}
	}

	public override string Name
	{
		get
		{
			return Localization.Get("WaterPowerupName");
		}
	}

	public override void Award()
	{
		App.User.SetUnlockedPowerup(User.Profile.PowerupType.WATER, true);
	}

	public override bool IsAvailable()
	{
		// Returns true when the water powerup is already unlocked.
		return App.User.HasUnlockedPowerup(User.Profile.PowerupType.WATER);
	}

	public void OnBeforeSerialize()
	{
	}

	public void OnAfterDeserialize()
	{
	}
}
