/// <summary>
/// Fixed coin amounts granted for one watched video and for one cross reward.
/// </summary>
public class FreeCoinsConfig {
  public const int coinsPerVideo = 500;
  public const int coinsPerCrossReward = 5000;
}
