// Stand-in for Unity's rendering types (renderers, materials, textures, sprites, cameras, canvases,
// RectTransform, particle systems): nothing is drawn; each keeps the values set on it.

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3 }
	public enum RenderMode { ScreenSpaceCamera = 1, WorldSpace }

	public class Material : Object
	{
		public Material() { }
		public Material(Material source) { name = source.name; }

		// Nothing is drawn and nothing reads shader properties back, so they are not kept.
		public void SetColor(string name, Color value) { }
		public void SetFloat(string name, float value) { }
	}

	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			this.width = width;
			this.height = height;
		}

		/// No pixels are kept: reading, applying and encoding hold no image.
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply(bool updateMipmaps) { }
		public byte[] EncodeToPNG() { return new byte[0]; }
		public byte[] EncodeToJPG() { return new byte[0]; }
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }

		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture };
		}
	}

	public class Renderer : Component
	{
		bool instanced;

		public Material sharedMaterial { get; set; }

		/// As in Unity, the first read gives this renderer its own copy of the shared material.
		public Material material
		{
			get
			{
				if (!instanced) sharedMaterial = sharedMaterial != null ? new Material(sharedMaterial) : new Material();
				instanced = true;
				return sharedMaterial;
			}
			set { sharedMaterial = value; instanced = true; }
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
		public bool flipY { get; set; }
	}

	public class ParticleSystem : Component
	{
		float started;
		bool isPlaying;

		public void Play() { isPlaying = true; started = Time.time; }
		public void Stop() { isPlaying = false; }
		public void Clear() { }

		public bool IsAlive()
		{
			return isPlaying && Time.time - started < 1f;  // no particles are simulated: an emission lasts a second
		}
	}

	public class Camera : Behaviour
	{
		/// The first active object tagged "MainCamera".
		public static Camera main
		{
			get
			{
				GameObject go = GameObject.FindGameObjectWithTag("MainCamera");
				return go == null ? null : go.GetComponent<Camera>();
			}
		}

		public float orthographicSize { get; set; } = 5f;
		public RenderTexture targetTexture { get; set; }
		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		public void Render() { }
	}

	public class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
		public RenderMode renderMode { get; set; }
		public int sortingOrder { get; set; }
	}

	public class CanvasRenderer : Component
	{
		public void SetAlpha(float alpha) { }
	}

	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition { get; set; }
	}
}
