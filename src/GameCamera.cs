/*
 * Orbitable camera that plays an intro clip on request and checks each frame whether the clip's
 * time has reached its length, raising EventIntroFinished when it has.
 */
using UnityEngine;

/// <summary>
/// Main in-game camera class.
/// </summary>
[RequireComponent(typeof(Animation))]
public class GameCamera : Orbitable {

  [SerializeField] private AnimationClip _introAnim;

  public System.Action EventIntroFinished;

  private Animation animation;

  public override void Awake() {
    base.Awake();
    animation = GetComponent<Animation>();
  }

  private void Update() {
    if (animation[_introAnim.name].time >= animation[_introAnim.name].length) {
      IntroFinised();
    }
  }

  #region Public

  public void PlayIntro() {
    // Looks the Animation up again instead of using the field cached in Awake.
    GetComponent<Animation>().Play(_introAnim.name);
  }

  public void IntroFinised() {
    EventIntroFinished?.Invoke();
  }

  #endregion Public
}
