/*
 * Holds one level's settings as a Unity asset: the XP figure, rank text, gold and lottery-ticket
 * rewards, and badge images. Callers read these values through getters. The badge getters load
 * their textures from Resources paths stored on the asset.
 */
using UnityEngine;

public class UserLevelData : ScriptableObject, ISerializationCallbackReceiver
{
	[SerializeField]
	private int _xp;
	[SerializeField]
	private string _rank;
	[SerializeField]
	[ReadOnly]
	private string _bigBadgePath;
	[SerializeField]
	[ReadOnly]
	private string _smallBadgePath;
	[SerializeField]
	private Texture2D _bigBadge;
	[SerializeField]
	private Texture2D _smallBadge;
	[SerializeField]
	private int _goldReward;
	[SerializeField]
	private int _lotteryTicketsReward;

	public int Xp
	{
		get
		{
			return _xp;
		}
	}

	public string Rank
	{
		get
		{
			return _rank;
		}
	}

	public int GoldReward
	{
		get
		{
			return _goldReward;
		}
	}

	public int LotteryTicketsReward
	{
		get
		{
			return _lotteryTicketsReward;
		}
	}

	public Texture2D BigBadge
	{
		get
		{
			// Loads through Resources.Load on every access using the stored path. The result is
			// null when nothing at that path is a Texture2D.
			return Resources.Load(_bigBadgePath) as Texture2D;
		}
	}

	public Texture2D SmallBadge
	{
		get
		{
			// Loads the same way as BigBadge, from the small-badge path.
			return Resources.Load(_smallBadgePath) as Texture2D;
		}
	}

	public void OnBeforeSerialize()
	{
	}

	public void OnAfterDeserialize()
	{
	}
}
