/*
 * A tip component that registers itself with TipSystemManager in Awake and unregisters in
 * OnDestroy, so it can be found by NameId. When _once is set, its done state is kept in
 * PlayerPrefs under NameId; otherwise it is kept in memory and cleared by Reset. The timed
 * overloads use Invoke by method name to defer the parameterless ShowTip, or to defer TipDone,
 * which marks the tip done and then hides it.
 */
using UnityEngine;

public class Tip : MonoBehaviour, ITutorialTip
{
    [SerializeField]
    private string _nameId;
    [SerializeField]
    private bool _once;

    private bool _tipDone;

    public string NameId { get { return _nameId; } }

    public void Awake()
    {
        TipSystemManager.RegisterListener(this);
    }

    public void OnDestroy()
    {
        TipSystemManager.UnRegisterListener(this);
    }

    public void TipDone()
    {
        if (_once)
        {
            PlayerPrefs.SetInt(NameId, 1);
        }
        else
        {
            _tipDone = true;
        }
        HideTip();
    }

    public bool IsTipDone()
    {
        if (_once)
        {
            return PlayerPrefs.GetInt(NameId, 0) == 1;
        }
        return _tipDone;
    }

    public void ShowTip(float time)
    {
        Invoke("ShowTip", time);
    }

    public void HideTip(float time)
    {
        Invoke("TipDone", time);
    }

    public virtual void ShowTip()
    {

    }

    public void Reset()
    {
        _tipDone = false;
    }

    public virtual void HideTip()
    {
        CancelInvoke("ShowTip");
    }
}
