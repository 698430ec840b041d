// Stand-in for the Unify community "Interpolate" helper (outside code, not in src/; written from Track.cs):
// a Catmull-Rom path through transforms.
using System.Collections.Generic;
using UnityEngine;

public static class Interpolate
{
	/// <summary>Yields node 0, then slices+1 points per segment ending on the next node (loop adds the closing segment).</summary>
	public static IEnumerable<Vector3> NewCatmullRom(Transform[] nodes, int slices, bool loop)
	{
		if (nodes == null || nodes.Length < 2) yield break;
		int n = nodes.Length, last = loop ? n : n - 1;
		yield return nodes[0].position;
		for (int i = 0; i < last; i++)
		{
			Vector3 p0 = ControlPoint(nodes, i - 1, loop), p1 = nodes[i].position, p2 = ControlPoint(nodes, i + 1, loop), p3 = ControlPoint(nodes, i + 2, loop);
			for (int s = 1; s <= slices + 1; s++)
			{
				float t = s / (float)(slices + 1), t2 = t * t, t3 = t2 * t;
				yield return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
			}
		}
	}

	static Vector3 ControlPoint(Transform[] nodes, int i, bool loop)
	{
		int n = nodes.Length;
		if (loop) return nodes[((i % n) + n) % n].position;
		if (i < 0) return 2f * nodes[0].position - nodes[1].position;
		if (i >= n) return 2f * nodes[n - 1].position - nodes[n - 2].position;
		return nodes[i].position;
	}
}
