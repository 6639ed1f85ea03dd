// Stand-in for the Unity engine (rendering, assets, camera, lights): objects hold the values set, nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On }
	public enum LightProbeUsage { Off }
	public enum ReflectionProbeUsage { Off }
}

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1 }
	public enum FogMode { ExponentialSquared = 3 }
	public enum LightShadows { None = 0, Soft = 2 }
	public enum ShadowProjection { CloseFit, StableFit }
	public enum ShadowResolution { Low, Medium, High }
	public enum MotionVectorGenerationMode { ForceNoMotion = 2 }
	public enum HorizontalWrapMode { Overflow = 1 }
	public enum VerticalWrapMode { Overflow = 1 }

	public class Shader : Object
	{
		internal Shader() { }

		/// <summary>
		/// Every name gives a new shader here, a fresh object on each call; Unity returns null when
		/// no shader of that name is in the build.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

		internal Material() { }

		public Shader shader { get; set; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return textures.TryGetValue("_MainTex", out Texture t) ? t : null; } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return offsets.TryGetValue("_MainTex", out Vector2 v) ? v : Vector2.zero; } set { SetTextureOffset("_MainTex", value); } }

		// A colour never set is white, as a blank material shows.
		public Color GetColor(string name) { return colors.TryGetValue(name, out Color c) ? c : new Color(1f, 1f, 1f, 1f); }
		public float GetFloat(string name) { return floats.TryGetValue(name, out float f) ? f : 0f; }
		public void SetColor(string name, Color value) { colors[name] = value; }
		public void SetFloat(string name, float value) { floats[name] = value; }
		public void SetTexture(string name, Texture value) { textures[name] = value; }
		public void SetTextureOffset(string name, Vector2 value) { offsets[name] = value; }
	}

	public class Texture : Object
	{
		// A blank texture is 8 x 8, as Unity's stand-in for a missing image.
		internal int w = 8, h = 8;

		internal Texture() { }

		public int width { get { return w; } }
		public int height { get { return h; } }
	}

	public class Texture2D : Texture
	{
		internal byte[] encoded;

		internal Texture2D() { }

		public Texture2D(int width, int height) { w = width; h = height; }

		/// <summary>
		/// Always white here, whatever the coordinates; Unity reads the texture's actual pixel.
		/// </summary>
		public Color GetPixel(int x, int y) { return new Color(1f, 1f, 1f, 1f); }
	}

	public static class ImageConversion
	{
		// The image bytes are kept as they are and given back when encoded.
		public static byte[] EncodeToJPG(this Texture2D tex) { return tex.encoded ?? new byte[0]; }

		/// <summary>
		/// Nothing is decoded here: the bytes are kept, the result is always true and width and
		/// height stay as they were, while Unity decodes the image, resizes the texture to it and
		/// returns false on data it cannot read.
		/// </summary>
		public static bool LoadImage(this Texture2D tex, byte[] data)
		{
			tex.encoded = data;
			return true;
		}
	}

	public class Sprite : Object
	{
		internal Sprite() { }
	}

	public class Font : Object
	{
		internal Font() { }
	}

	public class TextAsset : Object
	{
		readonly string content;

		public TextAsset() : this("") { }

		public TextAsset(string text) { content = text; }

		public string text { get { return content; } }
	}

	public struct CombineInstance
	{
		public Mesh mesh { get; set; }
		public Matrix4x4 transform { get; set; }
	}

	public class Mesh : Object
	{
		Vector3[] verts = new Vector3[0], norms = new Vector3[0];
		Vector2[] uv1 = new Vector2[0], uv2s = new Vector2[0], uv3s = new Vector2[0], uv4s = new Vector2[0];
		Color[] cols = new Color[0];
		int[] tris = new int[0];

		public Vector3[] vertices { get { return verts; } set { verts = value ?? new Vector3[0]; } }
		public Vector3[] normals { get { return norms; } set { norms = value ?? new Vector3[0]; } }
		public Color[] colors { get { return cols; } set { cols = value ?? new Color[0]; } }
		public int[] triangles { get { return tris; } set { tris = value ?? new int[0]; } }
		public Vector2[] uv { get { return uv1; } set { uv1 = value ?? new Vector2[0]; } }
		public Vector2[] uv2 { get { return uv2s; } }
		public Vector2[] uv3 { get { return uv3s; } }
		public Vector2[] uv4 { get { return uv4s; } }
		public int vertexCount { get { return verts.Length; } }

		// Concatenates the meshes, triangles shifted to their vertices; the matrices move the vertices (normals are kept).
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
		{
			// mergeSubMeshes is ignored: the result always has one triangle list, where Unity with
			// false keeps one submesh per combined instance.
			var v = new List<Vector3>(); var n = new List<Vector3>(); var c = new List<Color>(); var t = new List<int>();
			var u = new List<Vector2>[] { new List<Vector2>(), new List<Vector2>(), new List<Vector2>(), new List<Vector2>() };
			foreach (CombineInstance ci in combine) {
				Mesh m = ci.mesh;
				if (m == null) continue;
				foreach (int i in m.tris) t.Add(i + v.Count);
				foreach (Vector3 p in m.verts) v.Add(useMatrices ? ci.transform.MultiplyPoint3x4(p) : p);
				n.AddRange(m.norms); c.AddRange(m.cols);
				u[0].AddRange(m.uv1); u[1].AddRange(m.uv2s); u[2].AddRange(m.uv3s); u[3].AddRange(m.uv4s);
			}
			verts = v.ToArray(); norms = n.ToArray(); cols = c.ToArray(); tris = t.ToArray();
			uv1 = u[0].ToArray(); uv2s = u[1].ToArray(); uv3s = u[2].ToArray(); uv4s = u[3].ToArray();
		}

		/// <summary>
		/// Does nothing here; Unity recomputes the mesh's bounds from its vertices.
		/// </summary>
		public void RecalculateBounds() { }
	}

	public class MeshFilter : Component
	{
		Mesh shared;

		// One mesh for both; a filter without one gets an empty mesh.
		public Mesh sharedMesh { get { return mesh; } }
		/// <summary>
		/// Unity's mesh getter gives the filter its own copy of the shared mesh; here it is the
		/// same object, so a change to it reaches every filter holding that mesh.
		/// </summary>
		public Mesh mesh
		{
			get
			{
				if (shared == null) shared = new Mesh();
				return shared;
			}
			set { shared = value; }
		}
	}

	public class Renderer : Component
	{
		Material[] mats = new Material[1];

		public bool enabled { get; set; } = true;
		public bool receiveShadows { get; set; } = true;
		public bool useLightProbes { get; set; } = true;
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public LightProbeUsage lightProbeUsage { get; set; }
		public ReflectionProbeUsage reflectionProbeUsage { get; set; }
		public MotionVectorGenerationMode motionVectorGenerationMode { get; set; }
		// Nothing is measured: the bounds sit at the transform, of no size.
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		// The first material slot; a renderer without one gets a blank material.
		public Material sharedMaterial
		{
			get
			{
				if (mats[0] == null) mats[0] = new Material();
				return mats[0];
			}
			set { mats[0] = value; }
		}
		/// <summary>
		/// Unity's material getter gives this renderer its own copy of the material; here it is the
		/// shared one, so a change reaches every renderer that holds it.
		/// </summary>
		public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
		// A copy of the slots, as in Unity: a change reaches the renderer when the array is assigned.
		public Material[] sharedMaterials
		{
			get
			{
				if (mats[0] == null) mats[0] = new Material();
				return (Material[])mats.Clone();
			}
			set { mats = value != null && value.Length > 0 ? (Material[])value.Clone() : new Material[1]; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
	}

	public class TextMesh : Component
	{
		public string text { get; set; } = "";
	}

	public class Light : Behaviour
	{
		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
		public float intensity { get; set; } = 1f;
		public float shadowBias { get; set; } = 0.05f;
		public float shadowStrength { get; set; } = 1f;
		public LightShadows shadows { get; set; }
	}

	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float depth { get; set; }
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

		// Nothing is drawn: screen and world points are the same.
		public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
		public Vector3 WorldToScreenPoint(Vector3 position) { return position; }
	}

	public static class RenderSettings
	{
		public static bool fog { get; set; }
		public static Color fogColor { get; set; }
		public static float fogDensity { get; set; } = 0.01f;
		public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
		public static Color ambientLight { get; set; }
		public static Material skybox { get; set; }
	}

	public static class QualitySettings
	{
		static int level = 2;

		public static int shadowCascades { get; set; }
		public static float shadowDistance { get; set; }
		public static ShadowProjection shadowProjection { get; set; }
		public static ShadowResolution shadowResolution { get; set; }
		public static int vSyncCount { get; set; }

		public static int GetQualityLevel() { return level; }
		public static void SetQualityLevel(int index) { level = index; }
	}

	public static class Gizmos
	{
		public static Color color { get; set; }

		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawRay(Ray r) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}
}
