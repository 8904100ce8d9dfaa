// Stand-in for the Unity engine: Mesh, MeshFilter, Renderer/MeshRenderer, Material and Shader (they hold what is set; nothing draws).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Bounds
	{
		public Vector3 center { get; set; }
		public Vector3 extents { get; set; }
		public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
		public Vector3 size => extents * 2f;
		public Vector3 min => center - extents;
		public Vector3 max => center + extents;
	}

	public sealed class Mesh : Object
	{
		Vector3[] verts = new Vector3[0];
		/// <summary>
		/// This stub hands out and keeps the very arrays given for uv, triangles and normals, where
		/// Unity copies them both ways. Setting triangles also leaves bounds as they were, where
		/// Unity recalculates them.
		/// </summary>
		public Vector2[] uv { get; set; } = new Vector2[0];
		public int[] triangles { get; set; } = new int[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Bounds bounds { get; set; }

		public Vector3[] vertices
		{
			get => (Vector3[])verts.Clone();
			set => verts = value == null ? new Vector3[0] : (Vector3[])value.Clone();
		}

		public void RecalculateBounds()
		{
			if (verts.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
			Vector3 min = verts[0], max = verts[0];
			foreach (var v in verts)
			{
				min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
				max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
			}
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		// Each vertex normal is the normalized sum of its triangles' face normals.
		public void RecalculateNormals()
		{
			var n = new Vector3[verts.Length];
			var tri = triangles;
			for (int i = 0; i + 2 < tri.Length; i += 3)
			{
				Vector3 a = verts[tri[i]], b = verts[tri[i + 1]], c = verts[tri[i + 2]];
				Vector3 face = Vector3.Cross(b - a, c - a);
				n[tri[i]] += face;
				n[tri[i + 1]] += face;
				n[tri[i + 2]] += face;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			normals = n;
		}
	}

	public sealed class MeshFilter : Component
	{
		Mesh shared;
		bool instanced;

		public Mesh sharedMesh { get => shared; set { shared = value; instanced = false; } }

		// Reading gives this filter's own copy of a shared mesh, as in Unity; assigning sets it directly.
		public Mesh mesh
		{
			get
			{
				// When no mesh is assigned, this getter gives null. Unity instead creates a new
				// mesh and assigns it to the filter.
				if (shared != null && !instanced)
				{
					var copy = new Mesh { vertices = shared.vertices, uv = shared.uv, triangles = shared.triangles, normals = shared.normals, bounds = shared.bounds, name = shared.name + " Instance" };
					shared = copy;
					instanced = true;
				}
				return shared;
			}
			set { shared = value; instanced = true; }
		}
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();

		// Built-in shaders always exist; one object per name.
		public static Shader Find(string name)
		{
			// Any non-empty name gives a shader here, made on first request. Unity's Shader.Find
			// returns null for a name that no shader has.
			if (string.IsNullOrEmpty(name)) return null;
			if (!byName.TryGetValue(name, out Shader s) || s == null) byName[name] = s = new Shader { name = name };
			return s;
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> props = new Dictionary<string, object>();

		public Shader shader { get; set; }

		public Material(Shader shader) { this.shader = shader; }

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			foreach (var kv in source.props) props[kv.Key] = kv.Value;
		}

		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

		public void SetVector(string propertyName, Vector4 vector) => props[propertyName] = vector;

		Color GetColor(string propertyName) => props.TryGetValue(propertyName, out object v) ? (v is Color c ? c : v is Vector4 x ? (Color)x : Color.white) : Color.white;
		void SetColor(string propertyName, Color value) => props[propertyName] = value;
		Texture GetTexture(string propertyName) => props.TryGetValue(propertyName, out object v) ? v as Texture : null;
		void SetTexture(string propertyName, Texture texture) => props[propertyName] = texture;
	}

	public class Renderer : Component
	{
		Material[] shared = new Material[0];
		bool instanced;

		public bool enabled { get; set; } = true;

		public Material sharedMaterial
		{
			get => shared.Length > 0 ? shared[0] : null;
			set { shared = new[] { value }; instanced = false; }
		}

		public Material[] sharedMaterials
		{
			get => (Material[])shared.Clone();
			set { shared = value == null ? new Material[0] : (Material[])value.Clone(); instanced = false; }
		}

		// Reading gives this renderer's own copies of the shared materials (made once), as in Unity; an
		// assigned material is shared until read.
		public Material material
		{
			get { Instantiate(); return shared.Length > 0 ? shared[0] : null; }
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get { Instantiate(); return (Material[])shared.Clone(); }
			set { sharedMaterials = value; instanced = true; }
		}

		void Instantiate()
		{
			if (instanced) return;
			instanced = true;
			for (int i = 0; i < shared.Length; i++)
				if (shared[i] != null) shared[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)" };
		}
	}

	public sealed class MeshRenderer : Renderer { }

	// Styles for the immediate-mode GUI; nothing is drawn, so it holds nothing.
	public sealed class GUISkin : Object { }
}
