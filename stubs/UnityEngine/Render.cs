// Stand-in for Unity's rendering and sound (UnityEngine): Camera, textures, materials, sprites, renderers, particle
// systems, audio and Gizmos are placeholders that hold their values; a played clip is written to the log.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		[field: SerializeField] public float orthographicSize { get; set; } = 5;
		[field: SerializeField] public RenderTexture targetTexture { get; set; }
	}

	public class Texture : Object { }
	public enum RenderTextureFormat { ARGB32 }
	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { }
		/// <summary>
		/// Creates nothing and always reports success, unlike Unity, which allocates the texture on
		/// the GPU.
		/// </summary>
		public bool Create() => true;
		public void Release() { }
	}

	public class Material : Object { }
	public class Sprite : Object { }

	public class Renderer : Component
	{
		[field: SerializeField] public Material material { get; set; }
		[field: SerializeField] public int sortingOrder { get; set; }
		[field: SerializeField] public string sortingLayerName { get; set; } = "Default";
	}
	public class MeshRenderer : Renderer { }
	public class SpriteRenderer : Renderer
	{
		[field: SerializeField] public Sprite sprite { get; set; }
		[field: SerializeField] public Color color { get; set; } = Color.white;
		[field: SerializeField] public Vector2 size { get; set; } = Vector2.one;
	}

	public class ParticleSystem : Component
	{
		[SerializeField] float shapeRadius = 1;
		public ShapeModule shape => new ShapeModule(this);
		public struct ShapeModule
		{
			readonly ParticleSystem system;
			internal ShapeModule(ParticleSystem system) { this.system = system; }
			public float radius { get => system.shapeRadius; set => system.shapeRadius = value; }
		}
	}

	public class AudioClip : Object { }
	public class AudioSource : Behaviour
	{
		/// <summary>
		/// Writes the clip's name to the log instead of playing it, and ignores volumeScale.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale = 1) => Debug.Log("[audio] " + clip?.name);
	}

	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawSphere(Vector3 center, float radius) { }
	}
}
