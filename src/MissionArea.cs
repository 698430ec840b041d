/*
 * A trigger volume that reports airplane bodies entering and leaving it through two delegate
 * events, each passing the area and the colliding GameObject. A separate visual object is switched
 * by Activate and Deactivate. Awake hides it, so the visual stays hidden until something calls
 * Activate.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(CapsuleCollider))]
public class MissionArea : MonoBehaviour
{
    public static readonly int CollisionMask = -293;

    [SerializeField]
    private GameObject _visual;

    [SerializeField]
    private string _situationDescription;

    /// <summary>
    /// Both trigger callbacks compare collider.tag with this value, so colliders with any other tag
    /// raise no event.
    /// </summary>
    private readonly string AirplanecolliderTag = "AirplaneBody";

    public System.Action<MissionArea, GameObject> EnterAreaEvent;

    public System.Action<MissionArea, GameObject> ExitAreaEvent;

    public string SituationDescription
    {
        get
        {
            // The serialized text is used as a localization key, so the translated text is fetched
            // on every read.
            return Localization.Get(_situationDescription);
        }
    }

    private void Awake()
    {
        Deactivate();
    }

    private void OnTriggerEnter(Collider collider)
    {
        if (collider.tag != AirplanecolliderTag)
        {
            return;
        }

        // Events are optional; with no subscriber, the entry is ignored.
        if (EnterAreaEvent != null)
        {
            EnterAreaEvent(this, collider.gameObject);
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        if (collider.tag != AirplanecolliderTag)
        {
            return;
        }

        if (ExitAreaEvent != null)
        {
            ExitAreaEvent(this, collider.gameObject);
        }
    }

    public virtual void Activate()
    {
        _visual.SetActive(true);
    }

    public virtual void Deactivate()
    {
        _visual.SetActive(false);
    }
}
