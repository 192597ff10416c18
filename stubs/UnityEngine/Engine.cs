// A plain stand-in for the Unity engine's loop: levels, frames, messages, coroutines, time,
// screen and input. The host (example/) registers the levels and runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public const float FrameStep = 0.05f;
		public static readonly Dictionary<string, Action> Levels = new Dictionary<string, Action>();
		public static string LoadedLevel { get; private set; }
		public static bool Quitting { get; internal set; }

		internal static string pendingLevel;
		internal static float clock;
		internal static readonly List<GameObject> doomed = new List<GameObject>();
		static readonly List<GameObject> scene = new List<GameObject>();
		static readonly HashSet<object> started = new HashSet<object>(ReferenceEqualityComparer.Instance);
		static readonly List<Routine> routines = new List<Routine>();
		static List<GameObject> building;

		class Routine
		{
			public MonoBehaviour owner;
			public IEnumerator body;
			public float wait;
		}

		/// <summary>Removes every object, the kept ones too, and loads the level.</summary>
		public static void Boot(string level)
		{
			doomed.AddRange(scene);
			routines.Clear();
			Time.timeScale = 1;
			Quitting = false;
			Input.Set("");
			EndFrame();
			pendingLevel = level;
			Load();
		}

		public static void Frame(string input)
		{
			Input.Set(input);
			if(pendingLevel != null)
				Load();
			// Coroutines resume here, before any Start or Update of the frame, unlike Unity, which
			// resumes a coroutine that yielded null after all Update calls.
			foreach(Routine routine in routines.ToList())
				if(routine.owner.destroyed || ((routine.wait -= Time.deltaTime) <= 0.0001f && !Advance(routine)))
					routines.Remove(routine);
			foreach(MonoBehaviour behaviour in Live(typeof(MonoBehaviour)))
				if(started.Add(behaviour))
					Send(behaviour, "Start");
			Physics.Step();
			foreach(MonoBehaviour behaviour in Live(typeof(MonoBehaviour)))
				if(started.Contains(behaviour))
					Send(behaviour, "Update");
			clock += Time.deltaTime;
			EndFrame();
		}

		static void EndFrame()
		{
			foreach(GameObject gameObject in doomed.ToList())
				Remove(gameObject);
			doomed.Clear();
		}

		// A level asked for in a frame replaces the scene between that frame and the next.
		static void Load()
		{
			foreach(GameObject gameObject in scene.ToList())
				if(!Kept(gameObject))
					Remove(gameObject);
			LoadedLevel = pendingLevel;
			pendingLevel = null;
			building = new List<GameObject>();
			Levels[LoadedLevel]();
			List<GameObject> built = building;
			building = null;
			Enter(built);
		}

		static bool Kept(GameObject gameObject)
		{
			return gameObject.kept || (gameObject.transform.parent != null && Kept(gameObject.transform.parent.gameObject));
		}

		static void Remove(GameObject gameObject)
		{
			if(gameObject.destroyed)
				return;
			foreach(Transform child in gameObject.transform)
				Remove(child.gameObject);
			gameObject.transform.parent?.children.Remove(gameObject.transform);
			gameObject.destroyed = true;
			foreach(Component component in gameObject.components)
			{
				component.destroyed = true;
				started.Remove(component);
			}
			scene.Remove(gameObject);
		}

		// Objects made while a level is built belong to it; others are assets (prefabs) and never run.
		internal static void Made(GameObject gameObject)
		{
			building?.Add(gameObject);
		}

		internal static void Enter(List<GameObject> gameObjects)
		{
			foreach(GameObject gameObject in gameObjects)
				gameObject.born = clock;
			scene.AddRange(gameObjects);
			foreach(GameObject gameObject in gameObjects)
				foreach(MonoBehaviour behaviour in gameObject.components.OfType<MonoBehaviour>().ToList())
					Send(behaviour, "Awake");
		}

		internal static List<Component> Live(Type type)
		{
			return scene.Where(gameObject => !gameObject.destroyed && gameObject.activeInHierarchy)
				.SelectMany(gameObject => gameObject.components).Where(type.IsInstanceOfType).ToList();
		}

		internal static void Send(GameObject gameObject, string message, object argument)
		{
			foreach(MonoBehaviour behaviour in gameObject.components.OfType<MonoBehaviour>().ToList())
				Send(behaviour, message, argument);
		}

		static void Send(MonoBehaviour behaviour, string message, object argument = null)
		{
			MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if(method == null)
				return;
			try
			{
				method.Invoke(behaviour, method.GetParameters().Length == 0 ? null : new[] { argument });
			}
			catch(TargetInvocationException e)
			{
				// An exception thrown in a script message is rethrown and ends the frame, unlike
				// Unity, which logs it and goes on with the other scripts.
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
		}

		internal static void Run(MonoBehaviour owner, IEnumerator body)
		{
			var routine = new Routine { owner = owner, body = body };
			if(Advance(routine))
				routines.Add(routine);
		}

		static bool Advance(Routine routine)
		{
			if(!routine.body.MoveNext())
				return false;
			routine.wait = routine.body.Current is WaitForSeconds wait ? wait.seconds : 0;
			return true;
		}
	}

	public static class Application
	{
		public static void LoadLevel(string name) { Engine.pendingLevel = name; }
		public static void Quit() { Engine.Quitting = true; }
	}

	public static class Time
	{
		public static float timeScale = 1;
		/// <summary>
		/// A fixed 0.05 s times timeScale, unlike Unity, where deltaTime is the measured length of
		/// the last frame.
		/// </summary>
		public static float deltaTime { get { return Engine.FrameStep * timeScale; } }
	}

	public static class Screen
	{
		public static int width = 1920, height = 1080;
		public static bool showCursor = true;
	}

	public static class Debug
	{
		/// <summary>
		/// Always true here, unlike Unity, where it is true only in the editor and in development
		/// builds.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }
	}

	public enum KeyCode { M }

	/// <summary>The host sets one frame's input from a line: held keys and buttons, and axes as Name=value, split by commas.</summary>
	public static class Input
	{
		static HashSet<string> held = new HashSet<string>(), before = new HashSet<string>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

		internal static void Set(string line)
		{
			before = held;
			held = new HashSet<string>();
			axes.Clear();
			foreach(string item in line.Split(',').Select(item => item.Trim()).Where(item => item != ""))
			{
				string[] axis = item.Split('=');
				if(axis.Length == 2)
					axes[axis[0].Trim()] = float.Parse(axis[1], CultureInfo.InvariantCulture);
				else
					held.Add(item);
			}
		}

		public static bool GetKey(string name) { return held.Contains(name); }
		public static bool GetKeyDown(string name) { return held.Contains(name) && !before.Contains(name); }
		public static bool GetKeyDown(KeyCode key) { return GetKeyDown(key.ToString().ToLowerInvariant()); }
		/// <summary>
		/// Buttons are read as keys of the same name, unlike Unity, which maps button names to keys
		/// through its input manager.
		/// </summary>
		public static bool GetButtonDown(string name) { return GetKeyDown(name); }
		public static bool GetMouseButton(int button) { return GetKey("mouse " + button); }
		public static float GetAxisRaw(string name) { return axes.GetValueOrDefault(name); }
	}

	public static class Random
	{
		static readonly System.Random random = new System.Random();
		public static int Range(int min, int max) { return random.Next(min, max); }
		public static float Range(float min, float max) { return min + (float)random.NextDouble() * (max - min); }
	}
}
