/*
 * Shows one lottery reward: Setup binds a LotteryRewardData and resets the cell to its plain look,
 * Animate switches to the highlighted look and restarts the glow tweens, and StopAnimations
 * restores the plain look.
 */
using UnityEngine;

public class LotteryCell : MonoBehaviour
{
    [SerializeField]
    UILabel _cellTitle;
    
    [SerializeField]
    UITexture _cellTexture;


    [SerializeField]
    GameObject _bgTexture;

    [SerializeField]
    GameObject _bgTextureHighlight;

    [SerializeField]
    GameObject _glow;

    LotteryRewardData _lotteryData;

    public string Name
    {
        get
        {
            // Null until Setup has run.
            return _lotteryData != null ? _lotteryData.Name : null;
        }
    }

    public void Setup(LotteryRewardData lotteryData)
    {

        _lotteryData = lotteryData;

        _cellTitle.text = _lotteryData.Name;
        _cellTexture.mainTexture = _lotteryData.Thumbnail;
        _glow.SetActive(false);
        _bgTexture.SetActive(true);
        _bgTextureHighlight.SetActive(false);

    }

    public void Animate()
    {
        // Does nothing while the cell is inactive in the hierarchy, leaving the plain look in
        // place.
        if (gameObject.activeInHierarchy)
        {
            _bgTexture.SetActive(false);
            _bgTextureHighlight.SetActive(true);
            _glow.SetActive(true);
            UITweener[] tweens = _glow.GetComponents<UITweener>();
            foreach (UITweener tween in tweens)
            {
                tween.ResetToBeginning();
                tween.PlayForward();
            }
        }
    }

    public void StopAnimations()
    {
        StopAllCoroutines();
        _glow.SetActive(false);
        _bgTexture.SetActive(true);
        _bgTextureHighlight.SetActive(false);
    }

    public void Award()
    {
        // Forwards to the bound data, so Setup must have run first.
        _lotteryData.Award();
    }
}
