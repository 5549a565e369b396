// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.EventSystems,
// UnityEngine.SceneManagement, UnityEngine.SocialPlatforms): only the members that the game calls,
// plus what the host needs to build a scene, feed input and step frames. Nothing is rendered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            // Copies only the source's own components, as shallow field copies, with no children
            // and no parent; Unity clones the whole hierarchy.
            var source = (GameObject)original;
            var clone = new GameObject(source.name) { tag = source.tag };
            clone.transform.position = position;
            foreach (var c in source.components.Skip(1)) clone.Attach(c.Copy());
            return clone;
        }

        /// <summary>
        /// Removes the object from the scene at once and leaves its children; Unity destroys it,
        /// with its children, at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj) => GameObject.Scene.Remove((GameObject)obj);

        public static T FindObjectOfType<T>() where T : Component =>
            GameObject.Scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().FirstOrDefault();
    }

    public class GameObject : Object
    {
        /// <summary>The objects of the loaded scene; a prefab is kept out of it.</summary>
        public static readonly List<GameObject> Scene = new();
        public readonly List<Component> components = new();
        public string tag;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name, GameObject parent = null, bool inScene = true)
        {
            this.name = name;
            Attach(new Transform { parent = parent?.transform });
            if (inScene) Scene.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => activeSelf = value;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            // Awake runs here even on an inactive object; Unity delays Awake until the object
            // first becomes active.
            if (Scene.Contains(this)) (component as MonoBehaviour)?.Call("Awake");
            return component;
        }

        public static GameObject Find(string name) => Scene.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Scene.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();

        public void SendMessage(string methodName, object value)
        {
            // A missing method is skipped silently; Unity's SendMessage logs an error by default
            // when no script has it.
            foreach (var b in components.OfType<MonoBehaviour>().ToList()) b.Call(methodName, value);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        internal Component Copy() => (Component)MemberwiseClone();
    }

    public class MonoBehaviour : Component
    {
        /// <summary>Set by the host's player loop once Start has run.</summary>
        public bool started;

        /// <summary>Runs a message method such as Awake, Start or Update, if the script has one.</summary>
        public void Call(string method, params object[] args) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, args);
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Transform parent;

        // Finds a child by name, active or not.
        public Transform Find(string name) =>
            GameObject.Scene.FirstOrDefault(g => g.transform.parent == this && g.name == name)?.transform;

        public Transform FindChild(string name) => Find(name);
    }

    public class RectTransform : Component
    {
        public Vector2 sizeDelta;
        public Rect rect => new Rect { width = sizeDelta.x };
    }

    public struct Rect { public float width; }
    public record struct Vector2(float x, float y);

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 zero => default;

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp(t, 0f, 1f);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }
    }

    public struct Quaternion { public static Quaternion identity => default; }

    public record struct Color(float r, float g, float b, float a)
    {
        public static Color green => new(0f, 1f, 0f, 1f);
        public static Color yellow => new(1f, 0.92f, 0.016f, 1f);
        public static Color red => new(1f, 0f, 0f, 1f);
    }

    public enum RuntimePlatform { LinuxPlayer, Android }

    public static class Application
    {
        public static int targetFrameRate;
        public static RuntimePlatform platform;
    }

    public static class Time
    {
        public static float time;
        public static float deltaTime;
    }

    public static class Screen
    {
        public static int width;
        public static int height;
    }

    public enum TouchPhase { Began }
    public struct Touch { public TouchPhase phase; public Vector2 position; }

    public static class Input
    {
        public static readonly Dictionary<string, float> Axes = new();
        public static Touch[] touches = new Touch[0];
        public static int touchCount => touches.Length;
        /// <summary>
        /// Returns the set value at once; Unity's GetAxis eases keyboard axes toward their target
        /// over several frames.
        /// </summary>
        public static float GetAxis(string axisName) => Axes.GetValueOrDefault(axisName);
    }

    public static class Random
    {
        private static System.Random _random = new();
        public static int seed { set => _random = new System.Random(value); }
        public static int Range(int min, int max) => _random.Next(min, max);
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static float Abs(float f) => Math.Abs(f);
        public static float Round(float f) => MathF.Round(f);
    }

    /// <summary>Keeps its values in a file, so a later start reads what an earlier one saved.</summary>
    public static class PlayerPrefs
    {
        private static string _filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".playerprefs");
        private static Dictionary<string, int> _values;

        public static string FilePath { get => _filePath; set { _filePath = value; _values = null; } }

        private static Dictionary<string, int> Values => _values ??= File.Exists(FilePath)
            ? File.ReadAllLines(FilePath).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
            : new Dictionary<string, int>();

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static int GetInt(string key) => Values.GetValueOrDefault(key);
        public static void SetInt(string key, int value) => Values[key] = value;
        /// <summary>
        /// Values reach the file only on Save; Unity also writes them when the application quits.
        /// </summary>
        public static void Save() => File.WriteAllLines(FilePath, Values.Select(p => p.Key + "=" + p.Value));
    }

    public class Sprite : Object { }

    /// <summary>Loads the project's files under Resources/ beside the program; null where none is.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object, new() =>
            File.Exists(Path.Combine(AppContext.BaseDirectory, "Resources", path + ".png")) ? new T { name = Path.GetFileName(path) } : null;
    }

    public class AudioSource : Component
    {
        public bool mute;
        public float pitch = 1f;
        public bool isPlaying;
        /// <summary>How often Play was called, so the host can tell what was heard.</summary>
        public int playCount;

        /// <summary>
        /// isPlaying stays true until Stop; in Unity it turns false when a non-looping clip ends.
        /// </summary>
        public void Play() { isPlaying = true; playCount++; }
        public void Stop() => isPlaying = false;
    }

    public class Animation : Component
    {
        public bool isPlaying;
        public void Play() => isPlaying = true;
    }

    public class Animator : Component
    {
        private readonly Dictionary<string, bool> _bools = new();
        public void SetBool(string name, bool value) => _bools[name] = value;
        public bool GetBool(string name) => _bools.GetValueOrDefault(name);
    }

    public static class Social
    {
        public static ISocialPlatform Active;
        /// <summary>
        /// Throws while Active is null; Unity falls back to a default platform.
        /// </summary>
        public static ILocalUser localUser => Active.localUser;
        public static void ReportScore(long score, string board, Action<bool> callback) => Active.ReportScore(score, board, callback);
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => Active.ReportProgress(achievementID, progress, callback);
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportScore(long score, string board, Action<bool> callback);
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
    }
}

namespace UnityEngine.SceneManagement { }

namespace UnityEngine.UI
{
    public class Text : Component { public string text; }

    public class Image : Component
    {
        public Sprite sprite;
        public Color color;
    }

    public class Button : Component, IPointerEnterHandler
    {
        public bool isPointerInside;
        public Image image => GetComponent<Image>();
        public void OnPointerEnter(PointerEventData eventData) => isPointerInside = true;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current;
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
        private void Awake() => current = this;
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public static class ExecuteEvents
    {
        public static readonly Action<IPointerEnterHandler, PointerEventData> pointerEnterHandler = (h, e) => h.OnPointerEnter(e);

        public static void Execute(GameObject target, PointerEventData eventData, Action<IPointerEnterHandler, PointerEventData> handler)
        {
            foreach (var h in target.components.OfType<IPointerEnterHandler>()) handler(h, eventData);
        }
    }
}
