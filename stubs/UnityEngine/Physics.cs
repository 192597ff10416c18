// A plain stand-in for the Unity engine's physics: bodies that move by their velocity, sphere
// colliders that send trigger and collision messages, and rays.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public float drag;

		public void AddForce(Vector3 force) { velocity = velocity + force * Time.deltaTime; }
		/// <summary>
		/// The force is applied as given, ignoring the body's rotation, unlike Unity, which applies
		/// it in local space.
		/// </summary>
		public void AddRelativeForce(Vector3 force) { AddForce(force); }
	}

	public class Collider : Component
	{
		public bool isTrigger;
	}

	public class SphereCollider : Collider
	{
		public float radius = 0.5f;
	}

	public class Collision
	{
		public Transform transform;
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Transform transform;
	}

	public static class Physics
	{
		static HashSet<(SphereCollider, SphereCollider)> contacts = new HashSet<(SphereCollider, SphereCollider)>();

		internal static void Step()
		{
			foreach(Rigidbody body in Engine.Live(typeof(Rigidbody)))
			{
				body.transform.position = body.transform.position + body.velocity * Time.deltaTime;
				body.velocity = body.velocity * System.MathF.Max(0, 1 - body.drag * Time.deltaTime);
			}
			var touching = new HashSet<(SphereCollider, SphereCollider)>();
			List<SphereCollider> colliders = Engine.Live(typeof(SphereCollider)).Cast<SphereCollider>().ToList();
			for(int i = 0; i < colliders.Count; i++)
				for(int j = i + 1; j < colliders.Count; j++)
				{
					SphereCollider a = colliders[i], b = colliders[j];
					// Triggers report contact even when neither side has a Rigidbody, unlike
					// Unity, which needs a Rigidbody on one of them.
					bool trigger = a.isTrigger || b.isTrigger;
					if((a.transform.position - b.transform.position).magnitude >= a.radius + b.radius
						|| (!trigger && a.rigidbody == null && b.rigidbody == null))
						continue;
					touching.Add((a, b));
					if(!contacts.Contains((a, b)))
						Both(a, b, trigger ? "OnTriggerEnter" : "OnCollisionEnter");
					if(trigger)
						Both(a, b, "OnTriggerStay");
				}
			foreach((SphereCollider a, SphereCollider b) in contacts)
				if(a != null && b != null && !touching.Contains((a, b)))
					Both(a, b, a.isTrigger || b.isTrigger ? "OnTriggerExit" : "OnCollisionExit");
			contacts = touching;
		}

		static void Both(Collider a, Collider b, string message)
		{
			bool collision = message.StartsWith("OnCollision");
			Engine.Send(a.gameObject, message, collision ? new Collision { transform = b.transform } : b);
			Engine.Send(b.gameObject, message, collision ? new Collision { transform = a.transform } : a);
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction)
		{
			var hits = new List<RaycastHit>();
			Vector3 unit = direction.normalized;
			foreach(SphereCollider collider in Engine.Live(typeof(SphereCollider)))
			{
				Vector3 to = collider.transform.position - origin;
				float along = to.x * unit.x + to.y * unit.y + to.z * unit.z;
				float miss = (to - unit * along).magnitude;
				float depth = System.MathF.Sqrt(collider.radius * collider.radius - miss * miss);
				if(miss <= collider.radius && along + depth >= 0)
					hits.Add(new RaycastHit { point = origin + unit * System.MathF.Max(along - depth, 0), transform = collider.transform });
			}
			return hits.ToArray();
		}
	}
}
