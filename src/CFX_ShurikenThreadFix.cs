/*
 * When enabled, turns off emission on every particle system in its children, then re-enables and
 * replays them one frame later.
 */
using UnityEngine;
using System.Collections;

public class CFX_ShurikenThreadFix : MonoBehaviour {

    ParticleSystem[] systems;

    void OnEnable()
    {
        systems = GetComponentsInChildren<ParticleSystem>();

        foreach (var system in systems)
        {
            system.enableEmission = false;            
        }
        StartCoroutine("WaitFrame");
    }

    IEnumerator WaitFrame()
    {
        // Resumes on the next frame.
        yield return null;

        foreach (var system in systems)
        {
            system.enableEmission = true; 
            system.Play(true);
        }        
    }
}
