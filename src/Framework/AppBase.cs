using System.Collections;
using BRIBEVEL;
using BRIBEVEL.Core;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Framework
{
    /// <summary>
    /// Base of the application object: scene changes behind a screen fade, the build number check
    /// and the device audio mute.
    /// </summary>
    public abstract class AppBase<T> : AutoLoadManager<T> where T : MonoBehaviour
    {
        private const string BuildNumberKey = "Framework.AppBase.BuildNumber";

        [SerializeField]
        private float _fadeDuration = 0.5f;

        /// <summary>
        /// True from the call to LoadSceneAsync until the new scene is loaded and faded in.
        /// </summary>
        public bool ChangingScene { get; private set; }

        /// <summary>
        /// Opacity of the black screen cover: 1 at launch, 0 once faded in.
        /// </summary>
        public float FadeAlpha { get; private set; } = 1f;

        /// <summary>
        /// True when the stored build number differs from BuildInfo.BuildNumber (also on the first
        /// run). Read once in Awake, which then stores the current number.
        /// </summary>
        protected bool HasBuildNumberChanged { get; private set; }

        /// <summary>
        /// The device's own mute (a ring switch); Android has none, so it is never set here.
        /// </summary>
        protected virtual bool IsAudioMuted
        {
            get { return false; }
        }

        protected override void Awake()
        {
            base.Awake();
            HasBuildNumberChanged = PlayerPrefs.GetString(BuildNumberKey, string.Empty) != BuildInfo.BuildNumber;
            PlayerPrefs.SetString(BuildNumberKey, BuildInfo.BuildNumber);
        }

        /// <summary>
        /// Fades to black (when fadeOut is set), loads the scene alone, then fades in.
        /// </summary>
        protected Coroutine LoadSceneAsync(string scene, bool fadeOut = true)
        {
            ChangingScene = true;
            return StartCoroutine(LoadSceneRoutine(scene, fadeOut));
        }

        /// <summary>
        /// Loads a scene on top of the current ones; onLoaded runs once it is in.
        /// </summary>
        public static IEnumerator LoadSceneAdditiveAsync(string scene, System.Action onLoaded = null)
        {
            yield return SceneManager.LoadSceneAsync(scene, LoadSceneMode.Additive);
            if (onLoaded != null)
            {
                onLoaded();
            }
        }

        protected void InitialFadeFromBlack()
        {
            StartCoroutine(Fade(0f));
        }

        private IEnumerator LoadSceneRoutine(string scene, bool fadeOut)
        {
            if (fadeOut)
            {
                yield return Fade(1f);
            }
            yield return SceneManager.LoadSceneAsync(scene);
            yield return Fade(0f);
            ChangingScene = false;
        }

        private int _fadeCount;

        /// <summary>
        /// A newer fade takes over: the older one stops where it is.
        /// </summary>
        private IEnumerator Fade(float target)
        {
            int fade = ++_fadeCount;
            while (FadeAlpha != target && fade == _fadeCount)
            {
                FadeAlpha = _fadeDuration > 0f ? Mathf.MoveTowards(FadeAlpha, target, Time.unscaledDeltaTime / _fadeDuration) : target;
                yield return null;
            }
        }
    }
}
