using UnityEngine;

/// <summary>
/// App's graphics quality component (App.Quality); nothing in the game reads or sets it yet.
/// </summary>
public class Quality : MonoBehaviour
{
}
