// Stand-in for UnityEngine's renderers, meshes, materials, shaders and textures (the engine is not rebuilt here):
// they hold their values and draw nothing; a texture is a blank placeholder.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;
		Material _instance;
		// Local-space box the renderer covers (set by an asset); a MeshRenderer takes its mesh's bounds instead.
		public Bounds localBounds;

		public Material material
		{
			get
			{
				if (_instance == null) sharedMaterial = _instance = sharedMaterial != null ? new Material(sharedMaterial) : new Material((Shader)null);
				return _instance;
			}
			set { sharedMaterial = _instance = value; }
		}

		protected virtual Bounds LocalBounds => localBounds;

		// World-space box around the eight transformed corners of the local box.
		public Bounds bounds
		{
			get
			{
				Bounds lb = LocalBounds;
				Vector3 c = lb.center, e = lb.extents, p = transform.TransformPoint(c);
				var b = new Bounds(p, Vector3.zero);
				for (int i = 0; i < 8; i++)
					b.Encapsulate(transform.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
				return b;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
		protected override Bounds LocalBounds
		{
			get { var f = GetComponent<MeshFilter>(); return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : localBounds; }
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
	}

	public class Mesh : Object
	{
		Vector3[] _vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public Vector4[] tangents = new Vector4[0];
		public Vector3[] normals = new Vector3[0];
		int[] _triangles = new int[0];
		public Bounds bounds;

		public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set { _vertices = (Vector3[])value.Clone(); RecalculateBounds(); } }
		/// <summary>
		/// Any indices are stored here, even ones past the end of the vertex array, while Unity
		/// refuses such an array with an error about indices referencing out-of-bounds vertices.
		/// </summary>
		public int[] triangles { get => (int[])_triangles.Clone(); set => _triangles = (int[])value.Clone(); }

		public void Clear() { _vertices = new Vector3[0]; uv = new Vector2[0]; tangents = new Vector4[0]; normals = new Vector3[0]; _triangles = new int[0]; bounds = default; }

		public void RecalculateBounds()
		{
			if (_vertices.Length == 0) { bounds = default; return; }
			var b = new Bounds(_vertices[0], Vector3.zero);
			foreach (var v in _vertices) b.Encapsulate(v);
			bounds = b;
		}

		// Area-weighted face normals summed per vertex.
		public void RecalculateNormals()
		{
			var n = new Vector3[_vertices.Length];
			for (int i = 0; i + 2 < _triangles.Length; i += 3)
			{
				int a = _triangles[i], b = _triangles[i + 1], c = _triangles[i + 2];
				Vector3 f = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
				n[a] += f; n[b] += f; n[c] += f;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			normals = n;
		}
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, float> globalFloats = new Dictionary<string, float>();
		public static int globalMaximumLOD = int.MaxValue;

		/// <summary>
		/// The value is only kept in a dictionary that nothing here reads, while Unity makes it
		/// visible to every shader that declares a property of that name.
		/// </summary>
		public static void SetGlobalFloat(string name, float value) => globalFloats[name] = value;
	}

	public class Material : Object
	{
		public Shader shader;
		readonly Dictionary<string, object> props = new Dictionary<string, object> { ["_Color"] = Color.white, ["_MainTex"] = null };
		Vector2 _offset, _scale = Vector2.one;

		Material() { }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			shader = source.shader; name = source.name;
			props = new Dictionary<string, object>(source.props);
			_offset = source._offset; _scale = source._scale;
		}

		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Vector2 mainTextureOffset { get => _offset; set => _offset = value; }

		/// <summary>
		/// Only the two preset names and names set through SetColor count here, whatever the
		/// shader, while Unity answers from the properties the material's shader declares.
		/// </summary>
		public bool HasProperty(string name) => props.ContainsKey(name);
		public Color GetColor(string name) => props.TryGetValue(name, out var v) && v is Color c ? c : default;
		public void SetColor(string name, Color value) => props[name] = value;
	}

	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture : Object
	{
		protected int m_Width, m_Height;
		public virtual int width { get => m_Width; set => m_Width = value; }
		public virtual int height { get => m_Height; set => m_Height = value; }
	}

	public class Texture2D : Texture
	{
		Texture2D() { }
		public Texture2D(int width, int height) { m_Width = width; m_Height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

		// Reads only the picture's size (PNG or JPEG header); false for anything else, leaving an 8x8 texture.
		public bool LoadImage(byte[] data)
		{
			if (data != null && data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				m_Width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
				m_Height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
				return true;
			}
			if (data != null && data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
			{
				for (int i = 2; i + 8 < data.Length;)
				{
					if (data[i] != 0xFF) break;
					int marker = data[i + 1], len = data[i + 2] << 8 | data[i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						m_Height = data[i + 5] << 8 | data[i + 6];
						m_Width = data[i + 7] << 8 | data[i + 8];
						return true;
					}
					i += 2 + len;
				}
			}
			m_Width = m_Height = 8;
			return false;
		}
	}

	public static class QualitySettings
	{
		static int level = 2;
		/// <summary>
		/// Fixed at 2 in this stub, while Unity returns whichever level the project settings or
		/// SetQualityLevel selected.
		/// </summary>
		public static int GetQualityLevel() => level;
	}

	public static class RenderSettings
	{
		public static Color fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
		public static float fogDensity = 0.01f, fogStartDistance = 0f, fogEndDistance = 300f;
	}

	public static class Gizmos
	{
		public static Color color = Color.white;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawIcon(Vector3 center, string name) { }
	}
}
