using UnityEngine;

/// <summary>
/// Mission-mode drop: the airplane entering this trigger may drop its cargo, and the first drop
/// inside completes the objective.
/// </summary>
public class DropMissionObjective : MissionObjective
{
    /// <summary>
    /// A circle on the ground (x, z). The factor is 1 inside the drop zone radius and falls to 0 at
    /// the area radius.
    /// </summary>
    public class DropZone
    {
        private float _dropZoneRadius;
        private float _areaRadius;
        private Vector2 _center;

        public DropZone(float dropZoneRadius, float areaRadius, Vector2 center)
        {
            _dropZoneRadius = dropZoneRadius;
            _areaRadius = areaRadius;
            _center = center;
        }

        public float DistanceFactor(Vector2 position)
        {
            float distance = Vector2.Distance(position, _center);
            if (distance <= _dropZoneRadius)
                return 1f;
            return Mathf.Clamp01((_areaRadius - distance) / (_areaRadius - _dropZoneRadius));
        }
    }

    [SerializeField] private DropObject _dropObject;
    [SerializeField] private float _tolerance = 0.2f;

    private readonly string AirplanecolliderTag = "AirplaneBody";
    private bool _inside;

    public override void Deactivate()
    {
        base.Deactivate();
        LeaveZone();
    }

    private void OnTriggerEnter(Collider collider)
    {
        if (!Active || Completed || _airplane == null || !collider.CompareTag(AirplanecolliderTag))
            return;

        var col = GetComponent<CapsuleCollider>();
        var center = col.transform.position + col.center;
        _inside = true;
        _airplane.EventObjectDropped += ObjectDropped;
        _airplane.EnterDropZone(_dropObject, new DropZone(col.radius * _tolerance, col.radius, new Vector2(center.x, center.z)));
    }

    private void OnTriggerExit(Collider collider)
    {
        if (collider.CompareTag(AirplanecolliderTag))
            LeaveZone();
    }

    private void LeaveZone()
    {
        if (!_inside)
            return;
        _inside = false;
        _airplane.EventObjectDropped -= ObjectDropped;
        _airplane.ExitDropZone();
    }

    private void ObjectDropped(DropObject dropObject)
    {
        LeaveZone();
        NotifyCompleted();
    }
}
