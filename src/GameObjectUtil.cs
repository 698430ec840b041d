using UnityEngine;

public class GameObjectUtil {

  /// <summary>
  /// Find all the renderers bounds of one game object (including it's children)
  /// And returns  a new bound box which contains all this mesh bounds 
  /// </summary>
  public static Bounds FindGameObjectBounds(GameObject go) {
    // The box starts from the first renderer found (the root's, else a child's); with no renderer
    // at all it stays at the world origin with zero size.
    Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
    Renderer renderer = go.GetComponentInChildren<Renderer>();
    if (renderer != null) {
      bounds = renderer.bounds;
    }

    // The first renderer is included again; encapsulating the same bounds leaves the box
    // unchanged.
    Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
    if (renderers != null && renderers.Length > 0) {
      for (int i = 0; i < renderers.Length; i++) {
        bounds.Encapsulate(renderers[i].bounds);
      }
    }

    return bounds;
  }

}
