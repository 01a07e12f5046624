// Stand-in for the Unity engine, not the engine: only what the game's scripts and the example call.
// GameObject.RunFrame() and SceneManager.LoadScene(string) do the engine's part.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		internal bool destroyed;
		internal bool kept;

		// The object leaves the scene and is gone.
		public static void Destroy(Object obj)
		{
			obj.destroyed = true;
			GameObject.all.Remove(obj as GameObject);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			target.kept = true;
		}

		// True while the object exists and is not destroyed.
		public static implicit operator bool(Object obj)
		{
			return (object)obj != null && !obj.destroyed;
		}
	}

	public class GameObject : Object
	{
		internal static List<GameObject> all = new List<GameObject>();
		// What the store hands to the next frame.
		internal static List<Action> handed = new List<Action>();
		private List<MonoBehaviour> components = new List<MonoBehaviour>();

		public bool activeSelf { get; private set; } = true;

		public GameObject(string name)
		{
			this.name = name;
			all.Add(this);
		}

		public T AddComponent<T>() where T : MonoBehaviour, new()
		{
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			if (activeSelf)
				component.Call("Awake");
			return component;
		}

		public void SetActive(bool value)
		{
			activeSelf = value;
		}

		public static GameObject Find(string name)
		{
			return all.Find(obj => obj.activeSelf && obj.name == name);
		}

		// One frame: Start once, then Update, on each component of each active object, then what the store handed to it.
		public static void RunFrame()
		{
			foreach (GameObject obj in all.ToArray())
			{
				foreach (MonoBehaviour component in obj.components.ToArray())
				{
					if (obj && obj.activeSelf && !component.started)
					{
						component.started = true;
						component.Call("Start");
					}
					if (obj && obj.activeSelf)
						component.Call("Update");
				}
			}
			Action[] actions = handed.ToArray();
			handed.Clear();
			foreach (Action action in actions)
				action();
		}
	}

	public class MonoBehaviour : Object
	{
		public GameObject gameObject { get; internal set; }
		internal bool started;

		// Awake, Start and Update are private in the scripts: the engine calls them by name.
		internal void Call(string method)
		{
			GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}
	}

	public enum RuntimePlatform
	{
		OSXPlayer,
		IPhonePlayer,
		Android,
		LinuxPlayer,
	}

	public static class Application
	{
		public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.LinuxPlayer;
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		// Loading a scene destroys every object that DontDestroyOnLoad did not keep.
		public static void LoadScene(string sceneName)
		{
			foreach (GameObject obj in GameObject.all.ToArray())
			{
				if (!obj.kept)
					Object.Destroy(obj);
			}
		}
	}
}
