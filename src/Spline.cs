/*
 * Edit-mode tool that builds a flat ribbon mesh along a curve through controlPoints. When dirty is
 * set, Update samples the curve at roughly even spacing of step, in local space. It then rebuilds
 * the shared mesh with two vertices per sample, offset sideways by half of width. In play mode the
 * component removes itself, leaving whatever mesh was already generated.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode, RequireComponent(typeof(MeshFilter)), RequireComponent(typeof(MeshRenderer))]
public class Spline : MonoBehaviour
{
	
	public Vector3[] controlPoints = new Vector3[]{new Vector3(0,0,0), new Vector3(10,0,0), new Vector3(20,0,0)};
	public float controlSize = 1;
	public float pointSize = 0.1f;
	public float width = 1;
	public float step = 0.1f;
	public Vector3 normalDirection = new Vector3(0,0,1);
	public bool showPoints = true;
	
	List<Vector3> points = new List<Vector3>();
	
	Vector3[] vertices = null;
	Vector4[] tangents = null;
	Vector2[] uvs = null;
	int[] triangles = null;
	
	/// <summary>
	/// Update rebuilds the points and the mesh only while this is true, then clears it.
	/// </summary>
	[System.NonSerialized] public bool dirty = false;
	
	MeshFilter meshFilter = null;

	void Start()
	{
		if (Application.isPlaying)
		{
			Destroy(this);
			return;
		}
		meshFilter = GetComponent<MeshFilter>();
	}
	
	void Update()
	{
		if (dirty)
		{
			CalculateSplinePoints();
			GenerateGeometry();
			dirty = false;
		}
	}
	
	void CalculateSplinePoints()
	{
		points.Clear();
		if (controlPoints == null || controlPoints.Length < 2)
			return;
		// A step of zero or less would stop curPos from advancing and the loop would never end, so
		// it is replaced with 0.01.
		if (step <= 0)
			step = 0.01f;
		// curPos carries over between segments: if the last sample was at 0.95 and the next step
		// reaches 1.05, the next segment starts at 0.05, so spacing stays even across joins.
		float curPos = 1;
		for (int i = 0; i < controlPoints.Length - 1; i++)
		{
			Vector3 c1 = controlPoints[i];
			Vector3 c2 = controlPoints[i + 1];
			// The end segments use the one-sided chord as the tangent; interior points use half
			// the difference between their two neighbours.
			Vector3 m1 = i <= 0 ? controlPoints[i + 1] - controlPoints[i] : 0.5f * (controlPoints[i + 1] - controlPoints[i - 1]);
			Vector3 m2 = i >= controlPoints.Length - 2 ? controlPoints[i + 1] - controlPoints[i] : 0.5f * (controlPoints[i + 2] - controlPoints[i]);
			
			curPos--;
			while(curPos < 1)
			{
				// Length of the curve's derivative at curPos. Dividing step by it advances the
				// parameter by about step units of arc length: a length of 10 with step 0.1 moves
				// curPos by 0.01.
				float derivedLength = ((6*curPos*curPos - 6*curPos) * c1 + (3*curPos*curPos - 4*curPos + 1) * m1 + (-6*curPos*curPos + 6*curPos) * c2 + (3*curPos*curPos - 2*curPos) * m2).magnitude;
				// Evaluates the cubic Hermite basis at curPos from the two end points c1, c2 and
				// their tangents m1, m2.
				Vector3 curPoint = (2*curPos*curPos*curPos - 3*curPos*curPos + 1) * c1 + (curPos*curPos*curPos - 2*curPos*curPos + curPos) * m1 + (-2*curPos*curPos*curPos + 3*curPos*curPos) * c2 + (curPos*curPos*curPos - curPos*curPos) * m2;
				points.Add(curPoint);
				curPos = curPos + step / derivedLength;
			}
			
		}
	}
	
	void GenerateGeometry()
	{
		// Reuses the filter's existing shared mesh and creates one only if none is assigned.
		Mesh mesh = meshFilter.sharedMesh;
        if (!mesh)
		{
			mesh = new Mesh();
			mesh.name = "GeneratedMesh";
			meshFilter.sharedMesh = mesh;
		}
		
		if (points.Count < 2)
		{
			mesh.Clear();
			return;
		}
		
		vertices = new Vector3[points.Count * 2];
		tangents = new Vector4[points.Count * 2];
		uvs = new Vector2[points.Count * 2];
		// Two triangles for each consecutive pair of samples: 3 samples give 4 triangles, which is
		// 12 indices.
		triangles = new int[(points.Count * 2 - 2) * 3];
		float uStep  = 1.0f / (points.Count - 1);
		for (int i = 0; i < points.Count; i++)
		{
			// The last sample has no next point, so it uses the direction from the previous sample
			// instead.
			if (i == points.Count - 1)
			{
				Vector3 normal = Vector3.Cross(points[i] - points[i - 1], normalDirection).normalized;
				vertices[2 * i] = points[i] + normal * width / 2;
				vertices[2 * i + 1] = points[i] - normal * width / 2;
				tangents[2 * i] = (points[i] - points[i - 1]).normalized;
				tangents[2 * i + 1] = tangents[2 * i];
			}
			else
			{
				// The sideways offset is the cross product of the travel direction and
				// normalDirection: travel along +X with normalDirection +Z gives (0,-1,0).
				Vector3 normal = Vector3.Cross(points[i + 1] - points[i], normalDirection).normalized; 
				vertices[2 * i] = points[i] + normal * width / 2;
				vertices[2 * i + 1] = points[i] - normal * width / 2;
				tangents[2 * i] = (points[i + 1] - points[i]).normalized;
				tangents[2 * i + 1] = tangents[2 * i];
			}
			// U runs from 0 to 1 by sample index rather than by distance; V is 0 on one edge and 1
			// on the other.
			uvs[2 * i] = new Vector2(i * uStep, 0);
			uvs[2 * i + 1] = new Vector2(i * uStep, 1);
			if (i != points.Count - 1)
			{
				// The quad between samples i and i+1 is split into triangles (2i, 2i+1, 2i+3) and
				// (2i, 2i+3, 2i+2).
				triangles[6 * i] = 2 * i;
				triangles[6 * i + 1] = 2 * i + 1;
				triangles[6 * i + 2] = 2 * i + 3;
				triangles[6 * i + 3] = 2 * i;
				triangles[6 * i + 4] = 2 * i + 3;
				triangles[6 * i + 5] = 2 * i + 2;
			}
		}
		mesh.Clear();
		mesh.vertices = vertices;
		mesh.uv = uvs;
		mesh.tangents = tangents;
		mesh.triangles = triangles;
		mesh.RecalculateNormals();
	}
	
	void OnDestroy()
	{
		// In edit mode this destroys whatever mesh the filter holds, not only a mesh created by
		// GenerateGeometry.
		if (!Application.isPlaying && meshFilter && meshFilter.sharedMesh)
		{
			DestroyImmediate(meshFilter.sharedMesh);
			meshFilter.sharedMesh = null;
		}
	}
	
	void OnDrawGizmosSelected()
	{
		if (showPoints)
		{
			for (int i = 0; i < points.Count; i++)
				Gizmos.DrawSphere(transform.TransformPoint(points[i]), pointSize);
		}		
	}
}
