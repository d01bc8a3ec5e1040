// Plain stand-in for the engine (UnityEngine): cameras, renderers, meshes, materials and textures.
// Nothing is drawn; cameras project points, textures keep real pixels and PNG output goes through
// the BigGustave package.
using System;
using System.Collections.Generic;
using System.Linq;
using BigGustave;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5;
		public int cullingMask { get; set; } = -1;
		public RenderTexture targetTexture { get; set; }
		public float aspect => (float)Screen.width / Screen.height;

		public static Camera mainCamera =>
			GameObject.FindGameObjectsWithTag("MainCamera").Select(go => go.camera).FirstOrDefault(c => c != null);

		public Matrix4x4 cameraToWorldMatrix =>
			Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one) * Matrix4x4.Scale(new Vector3(1, 1, -1));

		Vector2 HalfExtents(float depth)
		{
			float h = orthographic ? orthographicSize : depth * Mathf.Sin(fieldOfView * Mathf.Deg2Rad / 2) / (float)Math.Cos(fieldOfView * Mathf.Deg2Rad / 2);
			return new Vector2(h * aspect, h);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 half = HalfExtents(p.z);
			return new Vector3((p.x / half.x + 1) / 2, (p.y / half.y + 1) / 2, p.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector2 half = HalfExtents(position.z);
			Vector3 p = new Vector3((position.x / Screen.width * 2 - 1) * half.x, (position.y / Screen.height * 2 - 1) * half.y, position.z);
			return transform.position + transform.rotation * p;
		}
	}

	public class Renderer : Component
	{
		Material shared;
		bool ownsMaterial;

		public bool enabled { get; set; } = true;

		public Material sharedMaterial {
			get => shared;
			set {
				shared = value;
				ownsMaterial = false;
			}
		}

		public Material material {
			get {
				if (!ownsMaterial && shared != null) {
					shared = new Material(shared);
					ownsMaterial = true;
				}
				return shared;
			}
			set => sharedMaterial = value;
		}

		public Bounds bounds {
			get {
				// Text bounds are estimated here at 0.1 units per character of the longest line
				// and per line, times characterSize, centred on the transform, where Unity
				// measures the font's glyphs; "ab\ncde" at size 1 gives 0.3 by 0.2.
				TextMesh text = GetComponent<TextMesh>();
				if (text != null) {
					string[] lines = (text.text ?? "").Split('\n');
					float size = 0.1f * text.characterSize;
					return new Bounds(transform.position, new Vector3(lines.Max(l => l.TrimEnd().Length) * size, lines.Length * size, 0));
				}
				MeshFilter filter = GetComponent<MeshFilter>();
				Bounds world = new Bounds(transform.position, Vector3.zero);
				if (filter != null && filter.sharedMesh != null && filter.sharedMesh.vertices.Length > 0) {
					Bounds local = filter.sharedMesh.bounds;
					world = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
					for (int i = 1; i < 8; i++) {
						world.Encapsulate(transform.TransformPoint(new Vector3(
							(i & 1) != 0 ? local.max.x : local.min.x, (i & 2) != 0 ? local.max.y : local.min.y, (i & 4) != 0 ? local.max.z : local.min.z)));
					}
				}
				return world;
			}
		}

		internal override void OnCloned() { ownsMaterial = false; }
	}

	public class MeshRenderer : Renderer {}

	public class SkinnedMeshRenderer : Renderer
	{
		public bool updateWhenOffscreen { get; set; }
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public int[] triangles { get; set; } = new int[0];

		public void Clear()
		{
			vertices = new Vector3[0];
			uv = new Vector2[0];
			triangles = new int[0];
		}

		public Bounds bounds {
			get {
				if (vertices.Length == 0) {
					return new Bounds(Vector3.zero, Vector3.zero);
				}
				Bounds b = new Bounds(vertices[0], Vector3.zero);
				foreach (Vector3 v in vertices) {
					b.Encapsulate(v);
				}
				return b;
			}
		}
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		public static Shader Find(string name)
		{
			if (!shaders.TryGetValue(name, out Shader shader)) {
				shaders[name] = shader = new Shader { name = name };
			}
			return shader;
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> properties = new Dictionary<string, object>();

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;
		public Vector2 mainTextureOffset { get; set; }
		public Vector2 mainTextureScale { get; set; } = Vector2.one;

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader.name;
			properties["_Color"] = Color.white;
		}

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			renderQueue = source.renderQueue;
			mainTextureOffset = source.mainTextureOffset;
			mainTextureScale = source.mainTextureScale;
			properties = new Dictionary<string, object>(source.properties);
		}

		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

		public Color GetColor(string property) => properties.TryGetValue(property, out object v) ? (Color)v : new Color(0, 0, 0, 0);
		public void SetColor(string property, Color value) { properties[property] = value; }
		public void SetFloat(string property, float value) { properties[property] = value; }
		public void SetMatrix(string property, Matrix4x4 value) { properties[property] = value; }
		public void SetTexture(string property, Texture value) { properties[property] = value; }
		public Texture GetTexture(string property) => properties.TryGetValue(property, out object v) ? (Texture)v : null;
	}

	public class Texture : Object
	{
		public virtual int width { get; }
		public virtual int height { get; }
	}

	public enum TextureFormat { ARGB32 }

	public class Texture2D : Texture
	{
		readonly Color[] pixels;

		public override int width { get; }
		public override int height { get; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) {}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}

		int Index(int x, int y) => Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1);

		public Color GetPixel(int x, int y) => pixels[Index(x, y)];
		public void SetPixel(int x, int y, Color color) { pixels[Index(x, y)] = color; }
		/// <summary>
		/// Both Apply overloads do nothing in this stub, where Unity uploads the changed pixels to
		/// the GPU; GetPixel already sees every SetPixel.
		/// </summary>
		public void Apply() {}
		public void Apply(bool updateMipmaps) {}

		/// <summary>
		/// Fills the covered pixels with black, where Unity copies them from the active render
		/// target; pixels that fall past the right or top edge are skipped.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height; y++) {
				for (int x = 0; x < (int)source.width; x++) {
					if (destX + x < width && destY + y < height) {
						pixels[(destY + y) * width + destX + x] = Color.black;
					}
				}
			}
		}

		public byte[] EncodeToPNG()
		{
			PngBuilder png = PngBuilder.Create(width, height, true);
			for (int y = 0; y < height; y++) {
				for (int x = 0; x < width; x++) {
					Color c = pixels[y * width + x];
					png.SetPixel(new Pixel(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a), false), x, height - 1 - y);
				}
			}
			return png.Save();
		}

		static byte ToByte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255);
	}

	public class RenderTexture : Texture
	{
		public override int width { get; }
		public override int height { get; }

		/// <summary>
		/// The depth argument is ignored and this RenderTexture keeps no pixels, so nothing can be
		/// rendered into it or read back from it.
		/// </summary>
		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class TextAsset : Object
	{
		public string text { get; }

		public TextAsset(string text) { this.text = text; }
	}

	public class TextMesh : Component
	{
		public string text { get; set; }
		public float characterSize { get; set; } = 1;
	}

	public class GUIText : Behaviour
	{
		public string text { get; set; }
	}

	public class GUITexture : Behaviour
	{
		public Rect pixelInset { get; set; }
	}
}
