/*
 * Each physics step turns a quarter of the way toward the player and closes 1% of the gap, so it
 * trails behind.
 */
using UnityEngine;


public class FollowPlayer : MonoBehaviour 
{

    [SerializeField]
    private Transform _player;

    private Vector3 _toPlayer;

    void FixedUpdate()
    {
        _toPlayer = _player.position - transform.position;
        transform.forward = Vector3.Lerp(transform.forward, _toPlayer.normalized, 0.25f);
        transform.position = Vector3.Lerp(transform.position, _player.position, 0.01f);
    }
}
