/// <summary>
/// A tutorial tip that can be marked done from outside the tip system (Tip implements it).
/// </summary>
public interface ITutorialTip
{
    void TipDone();
}
