// A plain stand-in for the Unity engine's objects: game objects, components, transforms and
// scripts, with Instantiate, Destroy and the engine's null for destroyed objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public virtual string name { get; set; }
		internal bool destroyed;

		static bool Gone(Object o) { return (object)o == null || o.destroyed; }
		public static bool operator ==(Object a, Object b) { return Gone(a) || Gone(b) ? Gone(a) && Gone(b) : (object)a == b; }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object other) { return this == other as Object; }
		public override int GetHashCode() { return base.GetHashCode(); }

		/// <summary>
		/// A clone keeps the original's name here, unlike Unity, which appends "(Clone)".
		/// </summary>
		public static Object Instantiate(Object original)
		{
			GameObject root = GameObjectOf(original);
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			Copy(root, map);
			foreach(object copy in map.Values.ToList())
				if(copy is Component)
					Relink(copy, map);
			var clone = (GameObject)map[root];
			clone.transform.parentTransform = null;
			Engine.Enter(map.Values.OfType<GameObject>().ToList());
			return (Object)map[original];
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object clone = Instantiate(original);
			Transform transform = GameObjectOf(clone).transform;
			transform.position = position;
			transform.rotation = rotation;
			return clone;
		}

		static GameObject GameObjectOf(Object obj)
		{
			return obj as GameObject ?? ((Component)obj).gameObject;
		}

		static void Copy(GameObject original, Dictionary<object, object> map)
		{
			var copy = (GameObject)original.MemberwiseClone();
			copy.components = original.components.Select(c => (Component)c.MemberwiseClone()).ToList();
			map[original] = copy;
			for(int i = 0; i < copy.components.Count; i++)
				map[original.components[i]] = copy.components[i];
			foreach(Transform child in original.transform.children)
				Copy(child.gameObject, map);
		}

		// References into the copied hierarchy point at the copies; assets stay shared.
		static void Relink(object copy, Dictionary<object, object> map)
		{
			for(Type type = copy.GetType(); type != typeof(Object); type = type.BaseType)
				foreach(FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object value = field.GetValue(copy);
					if(value is Array array)
					{
						array = (Array)array.Clone();
						if(array is Object[] objects)
							for(int i = 0; i < objects.Length; i++)
								objects[i] = (Object)Map(objects[i], map);
						field.SetValue(copy, array);
					}
					else if(value is List<Transform> children)
						field.SetValue(copy, children.ConvertAll(child => (Transform)map[child]));
					else if(value is Object)
						field.SetValue(copy, Map(value, map));
				}
		}

		static object Map(object value, Dictionary<object, object> map)
		{
			return value != null && map.TryGetValue(value, out object copy) ? copy : value;
		}

		public static void Destroy(Object obj)
		{
			// Destroying a component takes its whole game object here, unlike Unity, which removes
			// only that component.
			Engine.doomed.Add(GameObjectOf(obj));
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObjectOf(target).kept = true;
		}

		public static Object[] FindSceneObjectsOfType(Type type)
		{
			Component[] found = Engine.Live(type).ToArray();
			var array = Array.CreateInstance(type, found.Length);
			found.CopyTo(array, 0);
			return (Object[])array;
		}
	}

	public sealed class GameObject : Object
	{
		public int layer;
		internal bool activeSelf = true, kept;
		internal float born;
		internal List<Component> components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			AddComponent<Transform>();
			Engine.Made(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public T AddComponent<T>() where T : Component, new()
		{
			var component = new T { gameObject = this };
			components.Add(component);
			return component;
		}

		/// <summary>
		/// No OnEnable or OnDisable is sent here, unlike Unity.
		/// </summary>
		public void SetActive(bool value) { activeSelf = value; }
		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

		/// <summary>
		/// Inactive children are included here, unlike Unity's GetComponentsInChildren without its
		/// includeInactive argument, which skips them.
		/// </summary>
		public T[] GetComponentsInChildren<T>()
		{
			return components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>())).ToArray();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public Renderer renderer { get { return gameObject.renderer; } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform parentTransform;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1, 1, 1);
		public Quaternion localRotation, rotation;

		/// <summary>
		/// The world position is the sum of the parents' positions, ignoring their rotation and
		/// scale, unlike Unity.
		/// </summary>
		public Vector3 position
		{
			get { return parent == null ? localPosition : parent.position + localPosition; }
			set { localPosition = parent == null ? value : value - parent.position; }
		}

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				Vector3 world = position;
				parentTransform?.children.Remove(this);
				parentTransform = value;
				value?.children.Add(this);
				position = world;
			}
		}

		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
	}

	public class MonoBehaviour : Component
	{
		public void StartCoroutine(IEnumerator routine) { Engine.Run(this, routine); }
	}

	public class WaitForSeconds
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
}
