using UnityEngine;

public class GameObjectUtil {

  /// <summary>
  /// Find all the renderers bounds of one game object (including it's children)
  /// And returns  a new bound box which contains all this mesh bounds 
  /// </summary>
  public static Bounds FindGameObjectBounds(GameObject go) {
    // With no renderer on the root, the box starts at the world origin with zero size and stays
    // there if no child renderers exist.
    Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
    Renderer renderer = go.GetComponent<Renderer>();
    if (renderer != null) {
      bounds = renderer.bounds;
    }

    // The root's own renderer is included again; encapsulating the same bounds leaves the box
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
