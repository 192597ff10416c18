// A plain stand-in for the Unity engine's vectors, colours and maths.
namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;

		public Vector2(float x, float y) { this.x = x; this.y = y; }

		public float magnitude { get { return System.MathF.Sqrt(x * x + y * y); } }
		public Vector2 normalized { get { return magnitude > 0 ? this * (1 / magnitude) : this; } }
		public void Normalize() { this = normalized; }

		public static Vector2 operator *(Vector2 v, float f) { return new Vector2(v.x * f, v.y * f); }
		public static Vector2 operator *(float f, Vector2 v) { return v * f; }
		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y); }
		public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 zero { get { return new Vector3(); } }
		public static Vector3 back { get { return new Vector3(0, 0, -1); } }
		public float magnitude { get { return System.MathF.Sqrt(x * x + y * y + z * z); } }
		public Vector3 normalized { get { return magnitude > 0 ? this * (1 / magnitude) : this; } }

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 v, float f) { return new Vector3(v.x * f, v.y * f, v.z * f); }
	}

	public struct Quaternion
	{
		/// <summary>
		/// This struct has no fields, so identity carries no rotation, unlike Unity's identity with
		/// w = 1.
		/// </summary>
		public static Quaternion identity { get { return new Quaternion(); } }
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

		public static Color red { get { return new Color(1, 0, 0, 1); } }
		public static Color white { get { return new Color(1, 1, 1, 1); } }
	}

	public static class Mathf
	{
		public static float Ceil(float f) { return System.MathF.Ceiling(f); }
		public static float Clamp01(float value) { return System.Math.Clamp(value, 0, 1); }
		public static float Max(float a, float b) { return System.MathF.Max(a, b); }

		public static float MoveTowards(float current, float target, float maxDelta)
		{
			return System.MathF.Abs(target - current) <= maxDelta ? target : current + System.MathF.Sign(target - current) * maxDelta;
		}
	}
}
