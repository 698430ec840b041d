using UnityEngine;

/// <summary>
/// Time handling class.
/// </summary>
public class GameTime {
  #region Public

  /// <summary>
  /// Returns current frame delta time.
  /// </summary>
  public static float DeltaTime {
    get {
      // Zero while paused here or when the engine time scale is zero; Pause does not change
      // Time.timeScale.
      if (_paused || Mathf.Approximately(0, Time.timeScale)) {
        return 0;
      }

      return Time.deltaTime;
    }
  }

  public static void Pause() {
    _paused = true;
  }

  public static void Resume() {
    _paused = false;
  }

  #endregion

  #region Private

  private static bool _paused;

  #endregion
}
