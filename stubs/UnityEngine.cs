// Stand-in for the Unity engine (UnityEngine, UnityEngine.SceneManagement): only the members that the
// game's scripts and the start use. Objects, components, the life cycle (Awake, Start, Update,
// coroutines), scene loads, PlayerPrefs in a file, Resources from src/Resources. No rendering, no sound.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		internal bool destroyed;

		static bool Dead(Object o) => (object)o == null || o.destroyed;

		public static implicit operator bool(Object o) => !Dead(o);

		public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);

		public static bool operator !=(Object a, Object b) => !(a == b);

		public static void Destroy(Object obj)
		{
			if (Dead(obj))
			{
				return;
			}
			// Takes effect at once, so the object tests as null straight away; Unity destroys at
			// the end of the frame.
			obj.destroyed = true;
			// A destroyed component stays in its object's list here, so GetComponent still finds
			// it; Unity removes it.
			if (obj is GameObject go)
			{
				Engine.objects.Remove(go);
				go.transform.SetParent(null);
				foreach (var child in go.transform.children.ToArray())
				{
					Destroy(child.gameObject);
				}
				foreach (var component in go.components)
				{
					component.destroyed = true;
				}
			}
		}

		public static void DontDestroyOnLoad(Object target)
		{
			if (target is Component component)
			{
				target = component.gameObject;
			}
			if (target is GameObject go)
			{
				// Marks the root of any object as kept; Unity keeps only root objects and warns
				// for others.
				go.Root.persistent = true;
			}
		}

		/// <summary>Copies the object with its children and its components' field values.</summary>
		public static GameObject Instantiate(GameObject original)
		{
			var copy = original.Copy();
			Engine.Wake();
			return copy;
		}

		internal Object Clone() => (Object)MemberwiseClone();
	}

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool persistent;
		bool active = true;

		public Transform transform { get; private set; }

		public GameObject(string name = "GameObject")
		{
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.objects.Add(this);
		}

		public bool activeSelf => active;

		public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		internal GameObject Root => transform.parent == null ? this : transform.parent.gameObject.Root;

		public void SetActive(bool value)
		{
			// Only sets the flag; Unity also calls OnEnable or OnDisable.
			active = value;
		}

		public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

		/// <summary>A Transform added takes the place of the one the object had (as a RectTransform does).</summary>
		public T AddComponent<T>() where T : Component, new()
		{
			var component = new T { gameObject = this };
			if (component is Transform t)
			{
				components.Remove(transform);
				transform = t;
			}
			components.Add(component);
			return component;
		}

		internal GameObject Copy()
		{
			var copy = (GameObject)Clone();
			// Shallow copies: a field that points into the original hierarchy still points there,
			// where Unity points it to the matching copy.
			copy.components = components.Select(c => (Component)c.Clone()).ToList();
			foreach (var component in copy.components)
			{
				component.gameObject = copy;
				if (component is MonoBehaviour behaviour)
				{
					behaviour.awoken = behaviour.started = false;
				}
			}
			copy.transform = copy.GetComponent<Transform>();
			copy.transform.parent = null;
			copy.transform.children = new List<Transform>();
			copy.persistent = false;
			Engine.objects.Add(copy);
			foreach (var child in transform.children)
			{
				child.gameObject.Copy().transform.SetParent(copy.transform);
			}
			return copy;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform => gameObject.transform;

		public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

		/// <summary>The object itself first, then its children, depth first.</summary>
		public T GetComponentInChildren<T>() where T : class
		{
			return GetComponent<T>() ?? transform.children.Select(c => c.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
		}
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform parent;
		internal List<Transform> children = new List<Transform>();

		public Vector3 position;

		/// <summary>
		/// Matches a direct child by name only; Unity also takes a path with slashes.
		/// </summary>
		public Transform Find(string childName) => children.FirstOrDefault(c => c.gameObject.name == childName);

		public IEnumerator GetEnumerator() => children.GetEnumerator();

		/// <summary>
		/// worldPositionStays is ignored; Unity adjusts the local position to keep the world one.
		/// </summary>
		public void SetParent(Transform newParent, bool worldPositionStays = true)
		{
			parent?.children.Remove(this);
			parent = newParent;
			newParent?.children.Add(this);
		}
	}

	public class RectTransform : Transform
	{
		public Vector3 anchoredPosition3D;
		public Vector2 sizeDelta;
	}

	public class Behaviour : Component
	{
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;

		public void StartCoroutine(IEnumerator routine)
		{
			Engine.StartCoroutine(this, routine);
		}

		internal void Send(string message)
		{
			var method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
			method?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
		}
	}

	public class ScriptableObject : Object
	{
		/// <summary>Makes the class of that name, even with a private constructor, and runs its Awake.</summary>
		public static ScriptableObject CreateInstance(string className)
		{
			var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).First(t => t != null);
			var instance = (ScriptableObject)Activator.CreateInstance(type, true);
			instance.name = className;
			type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.Invoke(instance, null);
			return instance;
		}
	}

	/// <summary>The host's entry: registers what each scene holds, starts the game and runs frames.</summary>
	public static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
		static readonly List<Routine> routines = new List<Routine>();
		static int sceneToLoad = -1;
		static int frame;
		internal static KeyCode keyDown;

		public static void AddScene(int index, Action build)
		{
			scenes[index] = build;
		}

		/// <summary>As a new run of the game: no objects left from before, time running, then the scene.</summary>
		public static void Start(int scene)
		{
			foreach (var go in objects.ToArray())
			{
				Object.Destroy(go);
			}
			routines.Clear();
			Time.timeScale = 1;
			sceneToLoad = scene;
			FinishLoad();
		}

		/// <summary>Runs one frame of the given length, with the given key down during it.</summary>
		public static void Frame(float seconds, KeyCode key = KeyCode.None)
		{
			frame++;
			keyDown = key;
			Time.deltaTime = seconds * Time.timeScale;
			Time.time += Time.deltaTime;
			Wake();
			foreach (var behaviour in Behaviours(true).Where(b => !b.started))
			{
				behaviour.started = true;
				behaviour.Send("Start");
			}
			foreach (var behaviour in Behaviours(true))
			{
				if (behaviour && behaviour.gameObject.activeInHierarchy)
				{
					behaviour.Send("Update");
				}
			}
			foreach (var routine in routines.ToArray())
			{
				if (!routine.owner || !routine.owner.gameObject.activeInHierarchy || routine.frame < frame && Time.time >= routine.until && !routine.Next())
				{
					routines.Remove(routine);
				}
			}
			keyDown = KeyCode.None;
			FinishLoad();
		}

		static List<MonoBehaviour> Behaviours(bool awoken)
		{
			return objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(b => b.awoken == awoken).ToList();
		}

		internal static void Wake()
		{
			foreach (var behaviour in Behaviours(false))
			{
				behaviour.awoken = true;
				behaviour.Send("Awake");
			}
		}

		internal static void LoadScene(int index)
		{
			sceneToLoad = index;
		}

		/// <summary>Carries out a load asked for during the frame: the old scene goes, but what was kept.</summary>
		static void FinishLoad()
		{
			if (sceneToLoad < 0)
			{
				return;
			}
			int index = sceneToLoad;
			sceneToLoad = -1;
			foreach (var go in objects.Where(o => !o.Root.persistent).ToArray())
			{
				Object.Destroy(go);
			}
			scenes[index]();
			Wake();
		}

		internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var started = new Routine { owner = owner, routine = routine };
			if (started.Next())
			{
				routines.Add(started);
			}
		}

		class Routine
		{
			internal MonoBehaviour owner;
			internal IEnumerator routine;
			internal float until;
			internal int frame;

			internal bool Next()
			{
				if (!routine.MoveNext())
				{
					return false;
				}
				until = Time.time + (routine.Current is WaitForSeconds wait ? wait.seconds : 0f);
				frame = Engine.frame;
				return true;
			}
		}
	}

	public class WaitForSeconds
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public static class Time
	{
		public static float deltaTime;
		public static float timeScale = 1;
		internal static float time;
	}

	public enum KeyCode
	{
		None,
		Escape
	}

	public static class Input
	{
		public static bool GetKeyDown(KeyCode key) => Engine.keyDown == key;
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}
	}

	public static class Random
	{
		static readonly System.Random random = new System.Random();

		public static int Range(int min, int max) => random.Next(min, max);
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header)
		{
		}
	}

	public struct Vector2
	{
		public float x;
		public float y;
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public static Vector3 zero => new Vector3();
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a = 1f)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
	}

	/// <summary>Kept in the file that PLAYERPREFS_FILE names (playerprefs.txt by default), written on each change.</summary>
	public static class PlayerPrefs
	{
		static string path;
		static Dictionary<string, string> prefs;

		static Dictionary<string, string> Prefs
		{
			get
			{
				var file = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "playerprefs.txt";
				if (prefs == null || file != path)
				{
					path = file;
					prefs = File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Split('=', 2)).ToDictionary(p => p[0], p => p[1]) : new Dictionary<string, string>();
				}
				return prefs;
			}
		}

		static void Set(string key, string value)
		{
			Prefs[key] = value;
			File.WriteAllLines(path, prefs.Select(p => p.Key + "=" + p.Value));
		}

		public static bool HasKey(string key) => Prefs.ContainsKey(key);

		public static int GetInt(string key) => HasKey(key) ? int.Parse(prefs[key]) : 0;

		public static string GetString(string key) => HasKey(key) ? prefs[key] : "";

		public static void SetInt(string key, int value) => Set(key, value.ToString());

		public static void SetString(string key, string value) => Set(key, value);

		public static void DeleteAll()
		{
			Prefs.Clear();
			File.WriteAllText(path, "");
		}
	}

	public class TextAsset : Object
	{
		public string text;
	}

	public class Sprite : Object
	{
	}

	public class AudioClip : Object
	{
	}

	/// <summary>Reads the files of src/Resources, copied beside the program by the build.</summary>
	public static class Resources
	{
		static string Folder(string path) => Path.Combine(AppContext.BaseDirectory, "Resources", path);

		public static Object Load(string path)
		{
			var file = Directory.GetFiles(Path.GetDirectoryName(Folder(path)), Path.GetFileName(path) + ".*").FirstOrDefault();
			return file == null ? null : new TextAsset { name = path, text = File.ReadAllText(file) };
		}

		public static T[] LoadAll<T>(string path) where T : Sprite, new()
		{
			return Directory.GetFiles(Folder(path)).OrderBy(f => f).Select(f => new T { name = Path.GetFileNameWithoutExtension(f) }).ToArray();
		}

		/// <summary>
		/// Does nothing here; Unity unloads assets that nothing references.
		/// </summary>
		public static void UnloadUnusedAssets()
		{
		}
	}

	public enum SystemLanguage
	{
		English,
		French,
		German,
		Greek,
		Italian,
		Russian,
		Spanish
	}

	public enum RuntimePlatform
	{
		LinuxPlayer,
		WindowsPlayer,
		OSXPlayer,
		IPhonePlayer,
		Android
	}

	public static class Application
	{
		static readonly string[] codes = { "en", "fr", "de", "el", "it", "ru", "es" };

		/// <summary>From LANG, as de_DE.UTF-8; a language missing here gives English.</summary>
		public static SystemLanguage systemLanguage
		{
			get
			{
				var code = (Environment.GetEnvironmentVariable("LANG") ?? "").Split('_', '.')[0];
				return (SystemLanguage)Math.Max(0, Array.IndexOf(codes, code));
			}
		}

		/// <summary>This machine's; a test may set another.</summary>
		public static RuntimePlatform platform = OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : RuntimePlatform.LinuxPlayer;

		public static void OpenURL(string url)
		{
			Console.WriteLine("[link] opens " + url);
		}
	}

	public class Camera : Behaviour
	{
		static Camera camera;

		/// <summary>
		/// Makes a camera when none lives; Unity returns null when no enabled camera is tagged
		/// MainCamera.
		/// </summary>
		public static Camera main => camera ? camera : camera = new GameObject("Main Camera").AddComponent<Camera>();
	}

	public class AudioSource : Behaviour
	{
		/// <summary>
		/// Only prints the clip's name; Unity plays it from a temporary source at that position and
		/// volume.
		/// </summary>
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
		{
			Console.WriteLine("[sound] " + clip.name);
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		/// <summary>Loads at the end of the frame, as Unity does.</summary>
		public static void LoadScene(int sceneBuildIndex)
		{
			Engine.LoadScene(sceneBuildIndex);
		}
	}
}
