// A plain stand-in for the Unity engine's rendering, sound and particles: they keep what the
// scripts set, for the host to print and tests to read.
using System.Linq;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public Material material;
		public bool enabled = true;
	}

	public class Material : Object
	{
		public Color color = Color.white;

		public Material(string name) { this.name = name; }
		public Material(Material source) { name = source.name; color = source.color; }
	}

	public class TextMesh : Component
	{
		public string text;
	}

	public class LineRenderer : Renderer
	{
		public bool useWorldSpace = true;
		public Vector3[] positions = new Vector3[2];
		public Color startColor, endColor;
		public float startWidth, endWidth;

		public void SetPosition(int index, Vector3 position) { positions[index] = position; }
		public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
		public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
	}

	public class Camera : Component
	{
		public static Camera main { get { return (Camera)Engine.Live(typeof(Camera)).FirstOrDefault(); } }
	}

	public class AudioClip : Object
	{
	}

	public class AudioSource : Component
	{
		public bool mute;

		/// <summary>
		/// Only prints "sound" and the clip name to the console and plays nothing, unlike Unity,
		/// which plays the clip from a temporary object at that point.
		/// </summary>
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1)
		{
			System.Console.WriteLine("sound " + clip.name);
		}
	}

	public class ParticleEmitter : Component
	{
		public bool emit;
	}

	public class ParticleSystem : Component
	{
		public float duration = 1;

		public bool IsAlive() { return Engine.clock - gameObject.born < duration; }
	}
}
