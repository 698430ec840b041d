using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Airplane asset bundles. Here every bundle ships with the game: its prefabs are found in the
/// Resources folder _prefabsFolder, and a requested airplane is loaded on the next frame. An
/// airplane with no bundle resource name uses its serialized prefabs and is always ready.
/// </summary>
public class Bundles : MonoBehaviour
{
    public class AirplaneBundleState
    {
        /// <summary>
        /// Negative values are errors.
        /// </summary>
        public enum Status
        {
            ErrorDownload = -2,
            ErrorNoInternetConnection = -1,
            NotRequested = 0,
            Downloading = 1,
            Ready = 2
        }

        public Status CurrentStatus;
        public float Progress;
        public long ReadySize;
        public long TotalSize;
    }

    /// <summary>
    /// Raised with the bundle (airplane) name when a requested airplane is ready.
    /// </summary>
    public event Action<string> EventFinishedRequest;
    /// <summary>
    /// Raised once the list of bundles is known, at Start.
    /// </summary>
    public event Action EventManifestSet;

    [SerializeField]
    private string _prefabsFolder = "Airplanes/";

    private readonly Dictionary<string, AirplaneBundleState> _states = new Dictionary<string, AirplaneBundleState>();

    private void Start()
    {
        if (EventManifestSet != null)
        {
            EventManifestSet();
        }
    }

    /// <summary>
    /// Returns null (a real one, so ?? works) when the name is empty or no prefab has it.
    /// </summary>
    public GameObject FindPrefab(string resourceName)
    {
        if (string.IsNullOrEmpty(resourceName))
        {
            return null;
        }
        var prefab = Resources.Load<GameObject>(_prefabsFolder + resourceName);
        return prefab ? prefab : null;
    }

    public bool IsAirplaneReady(AirplaneData airplane)
    {
        return GetAirplaneState(airplane).CurrentStatus == AirplaneBundleState.Status.Ready;
    }

    public void RequestAirplane(AirplaneData airplane)
    {
        var state = GetAirplaneState(airplane);
        if (state.CurrentStatus != AirplaneBundleState.Status.Ready && state.CurrentStatus != AirplaneBundleState.Status.Downloading)
        {
            state.CurrentStatus = AirplaneBundleState.Status.Downloading;
            StartCoroutine(Load(airplane, state));
        }
    }

    public AirplaneBundleState GetAirplaneState(AirplaneData airplane)
    {
        AirplaneBundleState state;
        if (!_states.TryGetValue(airplane.name, out state))
        {
            state = new AirplaneBundleState();
            if (string.IsNullOrEmpty(airplane.AirplaneResourceName))
            {
                state.CurrentStatus = AirplaneBundleState.Status.Ready;
                state.Progress = 1f;
            }
            _states[airplane.name] = state;
        }
        return state;
    }

    /// <summary>
    /// A bundle whose airplane prefab is not in Resources fails with ErrorDownload.
    /// </summary>
    private IEnumerator Load(AirplaneData airplane, AirplaneBundleState state)
    {
        yield return null;
        if (FindPrefab(airplane.AirplaneResourceName) != null)
        {
            state.CurrentStatus = AirplaneBundleState.Status.Ready;
            state.Progress = 1f;
        }
        else
        {
            state.CurrentStatus = AirplaneBundleState.Status.ErrorDownload;
        }
        if (EventFinishedRequest != null)
        {
            EventFinishedRequest(airplane.name);
        }
    }
}
