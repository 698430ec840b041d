/*
 * Builds a track path from TrackControlPoint components. Awake collects them in hierarchy order
 * and caches a Catmull-Rom sequence from their transforms, with _betweenNodeCount extra nodes per
 * segment. GetPath turns that sequence into an array. In the editor, OnDrawGizmos collects the
 * control points again on every call, then draws a sphere per point, the path, and two lane edges
 * offset sideways. Each edge is rolled by the banking angle blended between neighbouring points,
 * with _helper used to find the sideways direction.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class Track : MonoBehaviour
{
    [SerializeField]
    float _controlPointGizmoSize = 10;
    [SerializeField]
    float _trackLaneGizmoSize = 2;

    [SerializeField]
    int _betweenNodeCount = 0;

    [SerializeField]
    Transform _helper;

    public float ControlPointGizmoSize { get { return _controlPointGizmoSize; } }

    public TrackControlPoint[] ControlPoints { get { return _controlPoints; } }
    public int BetweenNodeCount { get { return _betweenNodeCount; } }

    Transform[] _controlPointsTransform;
    TrackControlPoint[] _controlPoints;

    /// <summary>
    /// GetPath calls ToArray on this each time, so every caller gets a new array.
    /// </summary>
    System.Collections.Generic.IEnumerable<Vector3> nodes;

    void Awake()
    {
        UpdateControlPoints(ref _controlPoints, ref _controlPointsTransform);
        nodes = Interpolate.NewCatmullRom(_controlPointsTransform, _betweenNodeCount, false);
    }

    public Vector3[] GetPath()
    {
        if (nodes == null)
        {
            nodes = Interpolate.NewCatmullRom(_controlPointsTransform, _betweenNodeCount, false);
        }
        return nodes.ToArray();
    }

    Transform[] ToTransFormList(TrackControlPoint[] controlPoints)
    {
        Transform[] transforms = new Transform[controlPoints.Length];
        for (int i = 0; i < controlPoints.Length; i++)
        {
            transforms[i] = controlPoints[i].transform;
        }

        return transforms;
    }

    public bool UpdateControlPoints(ref TrackControlPoint[] controlPoints, ref Transform[] controlPointsTransform)
    {
        // GetComponentsInChildren includes a TrackControlPoint on this object itself, skips
        // inactive children, and returns them in hierarchy order, which becomes the order of the
        // path.
        controlPoints = GetComponentsInChildren<TrackControlPoint>();

        if (controlPoints == null || controlPoints.Length == 0)
        {
            return false;
        }

        controlPointsTransform = ToTransFormList(controlPoints);

        return true;
    }

    float AngleForPoint(TrackControlPoint[] controlPoints, float pathIndex)
    {
        float angle = 0;
        // Each segment spans _betweenNodeCount + 1 path nodes. For example, with a count of 3
        // there are 4 nodes per segment, so path index 9 gives index 2 and fraction 0.25, a
        // quarter of the way from point 2's angle to point 3's.
        int betweenNodes = _betweenNodeCount + 1;
        int index = Mathf.FloorToInt(pathIndex / betweenNodes);

        float fraction = (pathIndex % betweenNodes) / betweenNodes;

        // At or past the last control point there is no next angle to blend with, so the angle
        // stays 0.
        if (index < controlPoints.Length - 1)
        {
            angle = Mathf.LerpAngle(controlPoints[index].Angle, controlPoints[index + 1].Angle, fraction);
        }

        return angle;
    }

    Vector3 GetRightVector(Vector3 forward, float zAngle)
    {
        if (_helper != null)
        {
            // This changes the helper's real rotation: it faces along forward with world up, then
            // rolls by zAngle about that axis, so its right vector is the banked sideways
            // direction. Without a helper, the unbanked world right is used.
            _helper.LookAt(_helper.position + forward, Vector3.up);
            _helper.Rotate(0, 0, zAngle);
            return _helper.right;
        }
        return Vector3.right;
    }

    public void OnDrawGizmos()
    {
        TrackControlPoint[] controlPoints = null;
        Transform[] controlPointsTransform = null;

        if (!UpdateControlPoints(ref controlPoints, ref controlPointsTransform))
        {
            return;
        }

        Gizmos.color = Color.blue;
        for (int i = 0; i < controlPointsTransform.Length; i++)
        {
            Gizmos.DrawSphere(controlPointsTransform[i].position, _controlPointGizmoSize);
        }

        Vector3[] path = Interpolate.NewCatmullRom(controlPointsTransform, _betweenNodeCount, false).ToArray();

        Gizmos.color = Color.white;

        for (int i = 0; i < path.Length - 1; i++)
        {
            Vector3 node = path[i];
            Vector3 nextNode = path[i + 1];
            Gizmos.DrawLine(node, nextNode);

            float nodeAngle = AngleForPoint(controlPoints, i);
            float nextNodeAngle = AngleForPoint(controlPoints, i + 1);

            Vector3 forward = nextNode - node;
            Vector3 forwardNextNode = forward;

            // The last segment has no following node, so it reuses its own forward direction.
            if (i < path.Length - 2)
            {
                forwardNextNode = path[i + 2] - path[i + 1];
            }

            Vector3 right = GetRightVector(forward, nodeAngle) * _trackLaneGizmoSize;
            Vector3 rightNext = GetRightVector(forwardNextNode, nextNodeAngle) * _trackLaneGizmoSize;

            Gizmos.DrawLine(node + right, nextNode + rightNext);
            Gizmos.DrawLine(node, node + right);

            Gizmos.DrawLine(node - right, nextNode - rightNext);
            Gizmos.DrawLine(node, node - right);

            // Draws the cross lines at the final node, which no later iteration would draw.
            if (i == path.Length - 2)
            {
                Gizmos.DrawLine(nextNode, nextNode + rightNext);
                Gizmos.DrawLine(nextNode, nextNode - rightNext);
            }
        }
    }
}
