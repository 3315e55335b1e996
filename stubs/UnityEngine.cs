// Stand-in for the Unity engine: only the members that the game's scripts and the start call.
// Scenes are built in code by the builders in Engine.scenes, the stand-in for the scene files,
// and Engine.Frame runs the scripts as the engine's player loop does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly HashSet<GameObject> kept = new HashSet<GameObject>();
        internal static string activeScene, pendingScene;
        internal static bool building;

        /// <summary>Forgets every object, as a new start of the program does.</summary>
        public static void Reset()
        {
            objects.Clear();
            kept.Clear();
            activeScene = pendingScene = null;
        }

        /// <summary>One frame: a pending scene load, then FixedUpdate and Update of every started script.</summary>
        public static void Frame(float deltaTime)
        {
            while (pendingScene != null) Load();
            Time.deltaTime = deltaTime;
            // FixedUpdate runs exactly once per frame here, before Update and with the same
            // Time.deltaTime; Unity runs it on its own fixed timestep, zero or more times a frame.
            foreach (var method in new[] { "FixedUpdate", "Update" })
            {
                var live = objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).Where(c => c.started).ToList();
                foreach (var component in live) component.Call(method);
            }
        }

        static void Load()
        {
            activeScene = pendingScene;
            pendingScene = null;
            Remove(objects.Where(o => !kept.Contains(o.transform.root.gameObject)).ToList());
            building = true;
            scenes[activeScene]();
            building = false;
            Wake(objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).Where(c => !c.awake).ToList());
        }

        internal static void Remove(List<GameObject> removed)
        {
            Disable(removed.Where(o => o.activeInHierarchy));
            objects.RemoveAll(removed.Contains);
        }

        internal static void Disable(IEnumerable<GameObject> hidden)
        {
            foreach (var component in hidden.SelectMany(o => o.components).Where(c => c.awake).ToList()) component.Call("OnDisable");
        }

        // Awake and OnEnable of every component before any Start, as a scene load or a first SetActive does.
        internal static void Wake(List<Component> components)
        {
            foreach (var component in components)
            {
                if (!component.awake)
                {
                    component.awake = true;
                    component.Call("Awake");
                }
                component.Call("OnEnable");
            }
            foreach (var component in components.Where(c => !c.started))
            {
                component.started = true;
                component.Call("Start");
            }
        }
    }

    public class Object
    {
        public string name;

        /// <summary>False for null and, as in the engine, for a destroyed object or one from before Engine.Reset.</summary>
        public static implicit operator bool(Object target) =>
            target != null && Engine.objects.Contains(Owner(target));

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.Prepend<Object>(o)).OfType<T>().ToArray();

        /// <summary>Removes a game object with its children at once, where the engine waits for the frame's end.</summary>
        public static void Destroy(Object target) =>
            Engine.Remove(Engine.objects.Where(o => Under(o.transform, ((GameObject)target).transform)).ToList());

        static bool Under(Transform transform, Transform top) => transform != null && (transform == top || Under(transform.parent, top));

        public static void DontDestroyOnLoad(Object target) => Engine.kept.Add(Owner(target));

        static GameObject Owner(Object target) => target as GameObject ?? ((Component)target).gameObject;
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name, bool active = true)
        {
            this.name = name;
            activeSelf = active;
            transform = new Transform { gameObject = this };
            Engine.objects.Add(this);
        }

        public bool activeSelf { get; private set; }
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public GameObject gameObject => this;

        public static GameObject Find(string name) => FindObjectsOfType<GameObject>().FirstOrDefault(o => o.name == name);

        /// <summary>
        /// A tag that no object carries gives null here, even if the tag is not defined; Unity
        /// throws for a tag that is not defined in the project.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => FindObjectsOfType<GameObject>().FirstOrDefault(o => o.tag == tag);

        /// <summary>
        /// Unity calls Awake and OnEnable as soon as a component is added to an active object. This
        /// stub calls neither, so a component added outside a scene build is woken only by a later
        /// SetActive(true).
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this, name = name };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        /// <summary>Wakes or disables the scripts of every object that this shows or hides.</summary>
        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            var shown = new HashSet<GameObject>(Engine.objects.Where(o => o.activeInHierarchy));
            activeSelf = value;
            if (Engine.building) return;
            var changed = Engine.objects.Where(o => o.activeInHierarchy != shown.Contains(o)).ToList();
            if (value) Engine.Wake(changed.SelectMany(o => o.components).ToList());
            else Engine.Disable(changed);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        internal bool awake, started;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>
        /// Messages go to any Component here, private or public, matched by exact name with no
        /// parameters; Unity sends these messages only to script components.
        /// </summary>
        internal void Call(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);
    }

    public class MonoBehaviour : Component { }

    public class Transform
    {
        public Vector3 position;
        public Transform parent;
        public GameObject gameObject { get; internal set; }
        public Transform root => parent == null ? this : parent.root;

        /// <summary>Turns the position about the axis through point by angle degrees.</summary>
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            double radians = angle * Math.PI / 180, cos = Math.Cos(radians), sin = Math.Sin(radians);
            double length = Math.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
            double kx = axis.x / length, ky = axis.y / length, kz = axis.z / length;
            double vx = position.x - point.x, vy = position.y - point.y, vz = position.z - point.z;
            double dot = (kx * vx + ky * vy + kz * vz) * (1 - cos);
            position = new Vector3(
                (float)(point.x + vx * cos + (ky * vz - kz * vy) * sin + kx * dot),
                (float)(point.y + vy * cos + (kz * vx - kx * vz) * sin + ky * dot),
                (float)(point.z + vz * cos + (kx * vy - ky * vx) * sin + kz * dot));
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 up => new Vector3(0, 1, 0);
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public enum RuntimePlatform { OSXPlayer, WindowsPlayer, IPhonePlayer, Android, LinuxPlayer, WSAPlayerX86, WSAPlayerX64, WSAPlayerARM, tvOS }

    public static class Application
    {
        public static int targetFrameRate;
        public static string identifier;
        public static RuntimePlatform platform = RuntimePlatform.Android;
        /// <summary>The last URL handed to OpenURL: the stand-in has no browser to open it in.</summary>
        public static string openedURL;

        public static void OpenURL(string url)
        {
            openedURL = url;
            Debug.Log("OpenURL " + url);
        }
    }

    public static class AudioListener
    {
        public static float volume = 1;
    }

    public class AudioSource : Component
    {
        /// <summary>How often Play was called, so that a test can see that it played.</summary>
        public int timesPlayed;
        public void Play() => timesPlayed++;
    }

    /// <summary>Kept in a text file, a key and its value a line, written on every change.</summary>
    public static class PlayerPrefs
    {
        public static string path = "PlayerPrefs.txt";

        static Dictionary<string, string> Read() => File.Exists(path)
            ? File.ReadAllLines(path).Select(l => l.Split('\t')).ToDictionary(p => p[0], p => p[1])
            : new Dictionary<string, string>();

        public static string GetString(string key, string defaultValue = "") =>
            Read().TryGetValue(key, out var value) ? value : defaultValue;

        public static int GetInt(string key, int defaultValue = 0) =>
            int.TryParse(GetString(key), out var value) ? value : defaultValue;

        public static void SetInt(string key, int value) => SetString(key, value.ToString());

        public static void SetString(string key, string value)
        {
            var prefs = Read();
            prefs[key] = value;
            File.WriteAllLines(path, prefs.Select(p => p.Key + "\t" + p.Value));
        }

        public static void Save() { }
    }

    public class SerializeField : Attribute { }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public class HelpURLAttribute : Attribute { public HelpURLAttribute(string url) { } }
    public class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        event Action listeners;
        public void AddListener(Action call) => listeners += call;
        public void Invoke() => listeners?.Invoke();
    }

    public class UnityEvent<T0>
    {
        event Action<T0> listeners;
        public void AddListener(Action<T0> call) => listeners += call;
        public void Invoke(T0 arg0) => listeners?.Invoke(arg0);
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }

    public class Button : Component
    {
        public Events.UnityEvent onClick = new Events.UnityEvent();
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };

        /// <summary>Loads at the start of the next frame, as the engine does.</summary>
        public static void LoadScene(string sceneName) => Engine.pendingScene = sceneName;

        /// <summary>
        /// Unity's LoadSceneAsync returns an AsyncOperation and loads over several frames; here it
        /// returns nothing and loads at the next Engine.Frame, as LoadScene does.
        /// </summary>
        public static void LoadSceneAsync(string sceneName) => LoadScene(sceneName);
    }
}
