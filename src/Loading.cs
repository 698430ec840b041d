/*
 * Manages a loading screen: Awake removes the iOS object and selects the Android splash,
 * RemoveSplash unloads the splash's textures before destroying it, and OnEnable restarts every
 * child tweener each time the object is enabled.
 */
using UnityEngine;

public class Loading : MonoBehaviour
{
    [SerializeField]
    GameObject _ios;

    [SerializeField]
    GameObject _android;

    [SerializeField]
    GameObject _splashIos;

    [SerializeField]
    GameObject _splashAndroid;    
    
    GameObject _splash;    
    void Awake()
    {
        GameObject.Destroy(_ios);
        _splash = _splashAndroid;
    }

    public void RemoveSplash()
    {
        if (_splash != null)
        {
            // Includes inactive children, so textures of hidden parts are freed too.
            var textures = _splash.GetComponentsInChildren<UITexture>(true);
            foreach (UITexture t in textures)
            {
                Resources.UnloadAsset(t.mainTexture);
            }
            GameObject.DestroyImmediate(_splash);
            _splash = null;
        }
    }

    void LoadHideLogo()
    {
        GameObject.DestroyImmediate(_splash);
        _splash = null;
    }

    void OnEnable()
    {
        foreach (UITweener t in GetComponentsInChildren(typeof(UITweener)))
        {
            t.ResetToBeginning();
            t.Play(true);
        }
    }
}
