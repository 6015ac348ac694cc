// Stand-in for the Unity engine (namespaces UnityEngine, UnityEngine.UI, UnityEngine.EventSystems,
// UnityEngine.SceneManagement and TMPro). Unity is a host these machines lack: this plain stand-in
// holds only the members the game's scripts call, written from those callers, with the behaviour
// they rely on (objects and components, messages, frames, coroutines, input, PlayerPrefs,
// Resources). Host.cs is the hook that the start program in player/ drives it through. It is not
// Unity and holds no game logic.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName;

        public virtual string name { get => objectName; set => objectName = value; }

        static bool Alive(Object o) => !(o is null) && !o.destroyed;

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => Alive(a) ? ReferenceEquals(a, b) : !Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && !Alive(this);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>Takes effect at the end of the frame, then OnDestroy runs; a component is taken off its object.</summary>
        public static void Destroy(Object obj)
        {
            // Only a GameObject or Component is queued; any other Object passed here is ignored,
            // unlike Unity, whose Destroy also removes other objects such as assets.
            if ((obj is GameObject || obj is Component) && !Host.destroyQueue.Contains(obj))
            {
                Host.destroyQueue.Add(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            (target as GameObject ?? ((Component)target).gameObject).MoveToScene(Host.DontDestroyScene);
        }

        /// <summary>Active objects only, as in Unity.</summary>
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Host.Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();

        /// <summary>Copies the object, its children and their components under parent.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject copy = Copy(original, parent);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject Copy(GameObject source, Transform parent)
        {
            GameObject copy = new GameObject(source.name);
            copy.SetActive(false);
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component component in source.components.Skip(1))
            {
                copy.Attach(component.Clone());
            }
            foreach (Transform child in source.transform)
            {
                Copy(child.gameObject, copy.transform);
            }
            copy.SetActive(source.activeSelf);
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal string sceneName;
        bool active = true;

        public Transform transform { get; }

        /// <summary>A new object is active, at the root of the scene the running code belongs to.</summary>
        public GameObject(string name)
        {
            this.name = name;
            sceneName = Host.contextScene ?? Host.activeScene;
            // Every object gets a RectTransform here, unlike Unity, where a GameObject created
            // from code gets a plain Transform.
            transform = new RectTransform();
            Attach(transform);
            Host.objects.Add(this);
        }

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>Behaviours get Awake when their object first becomes active.</summary>
        public void SetActive(bool value)
        {
            active = value;
            if (activeInHierarchy)
            {
                Host.Wake(this);
            }
        }

        internal void MoveToScene(string scene)
        {
            sceneName = scene;
            foreach (Transform child in transform)
            {
                child.gameObject.MoveToScene(scene);
            }
        }

        internal IEnumerable<GameObject> Subtree(bool activeOnly)
        {
            if (activeOnly && !activeInHierarchy)
            {
                yield break;
            }
            yield return this;
            foreach (Transform child in transform)
            {
                foreach (GameObject g in child.gameObject.Subtree(activeOnly))
                {
                    yield return g;
                }
            }
        }

        internal void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour && activeInHierarchy)
            {
                Host.Wake(this);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            Attach(component);
            return component;
        }

        /// <summary>
        /// Scenes are not shipped, so a missing engine or UI component is added on first use; a
        /// missing game script stays missing.
        /// </summary>
        public T GetComponent<T>() where T : Component => (T)FirstOrAdded(components, typeof(T));

        public T[] GetComponents<T>() where T : Component => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>() where T : Component =>
            (T)FirstOrAdded(Subtree(true).SelectMany(g => g.components), typeof(T));

        public T[] GetComponentsInChildren<T>() where T : Component =>
            Subtree(true).SelectMany(g => g.components).OfType<T>().ToArray();

        Component FirstOrAdded(IEnumerable<Component> found, Type type) =>
            found.FirstOrDefault(type.IsInstanceOfType)
            ?? (typeof(MonoBehaviour).IsAssignableFrom(type) ? null : AddComponent(type));

        /// <summary>
        /// The active object of that name; one is made only when no object of that name exists at
        /// all, since the scene's own objects are not shipped. An inactive object is not found.
        /// </summary>
        public static GameObject Find(string name)
        {
            List<GameObject> named = Host.Objects.Where(g => g.name == name).ToList();
            return named.FirstOrDefault(g => g.activeInHierarchy) ?? (named.Count == 0 ? new GameObject(name) : null);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject?.name; set => gameObject.name = value; }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() where T : Component => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() where T : Component => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() where T : Component => gameObject.GetComponentsInChildren<T>();

        internal virtual Component Clone() => (Component)MemberwiseClone();
    }

    public class Transform : Component, IEnumerable
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get => parentTransform; set => SetParent(value); }
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 eulerAngles { get; set; }

        public Vector3 position
        {
            // World position here is only the sum of local positions up the chain, and the
            // parents' rotation and scale are ignored, unlike Unity, which applies them.
            get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform == null ? value : value - parentTransform.position;
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 world = position;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
                gameObject.MoveToScene(newParent.gameObject.sceneName);
            }
            if (worldPositionStays)
            {
                position = world;
            }
        }

        /// <summary>The child of that name; a missing child is made, as the scene is not shipped.</summary>
        public Transform Find(string childName)
        {
            Transform found = children.FirstOrDefault(c => c.name == childName);
            if (found == null)
            {
                found = new GameObject(childName).transform;
                found.SetParent(this, false);
            }
            return found;
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { routine = routine, owner = this };
            Host.coroutines.Add(coroutine);
            Host.Resume(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine != null)
            {
                coroutine.done = true;
            }
        }

        internal override Component Clone()
        {
            MonoBehaviour copy = (MonoBehaviour)base.Clone();
            copy.awoken = copy.started = false;
            return copy;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public sealed class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal float resumeAt;
        internal int frame;
        internal bool done;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Time
    {
        /// <summary>Game time, advanced by the host at a fixed step each frame.</summary>
        public static float time { get; internal set; }
    }

    public enum KeyCode
    {
        Tab = 9,
        Return = 13
    }

    public static class Input
    {
        internal static bool held, down, up;
        internal static KeyCode? key;

        public static Vector3 mousePosition { get; internal set; }
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;

        /// <summary>True during the one frame after Host.Key pressed that key.</summary>
        public static bool GetKeyDown(KeyCode key) => Input.key == key;
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Camera.main is one fixed Camera attached to no object, unlike Unity, which returns the
        /// enabled camera tagged MainCamera, or null if there is none.
        /// </summary>
        public static Camera main { get; } = new Camera();

        /// <summary>Screen and world coordinates are the same here.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine("[Log] " + message);
        public static void LogWarning(object message) => Console.Error.WriteLine("[Warning] " + message);
        public static void LogError(object message) => Console.Error.WriteLine("[Error] " + message);
    }

    public static class Application
    {
        static string data;

        /// <summary>The Assets folder beside the running assembly unless the host sets another.</summary>
        public static string dataPath
        {
            get => data ?? Path.Combine(AppContext.BaseDirectory, "Assets");
            set => data = value;
        }

        public static string streamingAssetsPath => dataPath + "/StreamingAssets";

        /// <summary>
        /// Quit only sets a flag the host loop reads, unlike a Unity player, where it closes the
        /// application.
        /// </summary>
        public static void Quit() => Host.QuitRequested = true;
    }

    /// <summary>Kept in a file beside the Assets folder, written by Save.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;
        static string loadedFrom;

        static string FilePath => Path.Combine(Path.GetDirectoryName(Path.GetFullPath(Application.dataPath)), "PlayerPrefs.txt");

        static Dictionary<string, object> Prefs
        {
            get
            {
                if (loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    prefs = new Dictionary<string, object>();
                    if (File.Exists(loadedFrom))
                    {
                        foreach (string[] line in File.ReadAllLines(loadedFrom).Select(l => l.Split('\t', 3)).Where(l => l.Length == 3))
                        {
                            prefs[line[1]] = line[0] == "i" ? int.Parse(line[2]) : line[0] == "f" ? float.Parse(line[2], CultureInfo.InvariantCulture) : (object)line[2];
                        }
                    }
                }
                return prefs;
            }
        }

        static T Get<T>(string key, T defaultValue) => Prefs.TryGetValue(key, out object value) && value is T found ? found : defaultValue;

        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Prefs[key] = value;
        public static void SetFloat(string key, float value) => Prefs[key] = value;
        public static void SetString(string key, string value) => Prefs[key] = value;
        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void DeleteKey(string key) => Prefs.Remove(key);
        public static void DeleteAll() => Prefs.Clear();

        /// <summary>
        /// Only Save writes the file, unlike Unity, which also saves PlayerPrefs when the
        /// application quits.
        /// </summary>
        public static void Save() => File.WriteAllLines(FilePath, Prefs.Select(p =>
            (p.Value is int ? "i" : p.Value is float ? "f" : "s") + "\t" + p.Key + "\t" + Convert.ToString(p.Value, CultureInfo.InvariantCulture)));
    }

    /// <summary>Reads Assets/Resources/&lt;path&gt;.&lt;any extension&gt;; art and audio are blank placeholders.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            string folder = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(path) ?? "");
            string file = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            if (file == null)
            {
                return null;
            }
            Object asset = typeof(T) == typeof(TextAsset) ? new TextAsset(File.ReadAllText(file)) : (Object)Activator.CreateInstance(typeof(T));
            asset.name = Path.GetFileName(path);
            return (T)asset;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    public class Sprite : Object
    {
    }

    /// <summary>A blank placeholder clip.</summary>
    public class AudioClip : Object
    {
        /// <summary>
        /// Every clip is 0 seconds long here, unlike Unity, where length is the clip's duration.
        /// </summary>
        public float length => 0f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Play sets isPlaying and only Stop clears it, unlike Unity, where it turns false once a
        /// non-looping clip ends.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        /// <summary>
        /// PlayOneShot has an empty body here, unlike Unity, which plays the clip once on this
        /// source.
        /// </summary>
        public void PlayOneShot(AudioClip oneShot) { }
    }

    public class AudioListener : Behaviour
    {
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    /// <summary>The engine sends OnMouseEnter, OnMouseOver and OnMouseExit by this box.</summary>
    public class BoxCollider2D : Behaviour
    {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);

        internal bool Contains(Vector3 point)
        {
            Vector3 center = transform.position;
            return Math.Abs(point.x - center.x) <= size.x * transform.localScale.x / 2f
                && Math.Abs(point.y - center.y) <= size.y * transform.localScale.y / 2f;
        }
    }

    public static class Mathf
    {
        public static float Sin(float f) => (float)Math.Sin(f);
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 MoveTowards(Vector2 current, Vector2 target, float maxDistanceDelta)
        {
            float dx = target.x - current.x, dy = target.y - current.y;
            float distance = (float)Math.Sqrt(dx * dx + dy * dy);
            return distance <= maxDistanceDelta || distance == 0f
                ? target
                : new Vector2(current.x + dx / distance * maxDistanceDelta, current.y + dy / distance * maxDistanceDelta);
        }

        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##})", x, y, z);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);
        public static Color red => new Color(1f, 0f, 0f);
        public static Color green => new Color(0f, 1f, 0f);
        public static Color blue => new Color(0f, 0f, 1f);
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:0.###}, {1:0.###}, {2:0.###}, {3:0.###})", r, g, b, a);
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }
}
