// Part of the Unity stand-in (see Engine.cs). Host is not a Unity class: it is the hook the start
// program in player/ uses to do the Unity player's part, and SceneManager is Unity's scene API on
// top of it. Scenes are not shipped, so their content comes from the player's scene table through
// BuildScene.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        public const string DontDestroyScene = "DontDestroyOnLoad";

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<string> loadedScenes = new List<string>();
        internal static string contextScene;
        internal static string activeScene;
        static readonly HashSet<GameObject> hovered = new HashSet<GameObject>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static int frameCount;

        /// <summary>Fills a scene that is being loaded; it runs with new objects going into that scene.</summary>
        public static Action<string> BuildScene;

        /// <summary>Game time added by each frame.</summary>
        public static float FrameStep = 0.02f;

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested;

        /// <summary>Every object of the loaded scenes, DontDestroyOnLoad included, in creation order.</summary>
        public static IEnumerable<GameObject> Objects => objects.Where(g => g.sceneName != null && !g.destroyed).ToList();

        public static IReadOnlyList<string> LoadedScenes => loadedScenes;

        /// <summary>An object kept outside every scene, as a prefab asset is.</summary>
        public static GameObject Asset(string name)
        {
            GameObject asset = new GameObject(name);
            asset.MoveToScene(null);
            return asset;
        }

        public static void Mouse(Vector3 position, bool held)
        {
            Input.mousePosition = position;
            Input.down = held && !Input.held;
            Input.up = !held && Input.held;
            Input.held = held;
        }

        public static void Key(KeyCode key) => Input.key = key;

        /// <summary>
        /// One frame: mouse messages, pending Starts, Updates, coroutines whose wait is over, then the
        /// frame's destroys.
        /// </summary>
        public static void Frame()
        {
            frameCount++;
            SendMouseMessages();
            List<MonoBehaviour> behaviours = Behaviours();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started))
            {
                if (Runs(behaviour))
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
            }
            foreach (MonoBehaviour behaviour in behaviours.Where(b => b.started))
            {
                if (Runs(behaviour))
                {
                    Send(behaviour, "Update");
                }
            }
            foreach (Coroutine coroutine in coroutines.ToList())
            {
                if (!coroutine.done && coroutine.frame < frameCount && Time.time >= coroutine.resumeAt)
                {
                    Resume(coroutine);
                }
            }
            coroutines.RemoveAll(c => c.done);
            foreach (Object doomed in destroyQueue.ToList())
            {
                if (doomed is Component component)
                {
                    component.destroyed = true;
                    component.gameObject.components.Remove(component);
                }
                else
                {
                    DestroyNow((GameObject)doomed);
                }
            }
            destroyQueue.Clear();
            Input.down = Input.up = false;
            Input.key = null;
            Time.time += FrameStep;
        }

        /// <summary>Runs code for a behaviour as the engine does: in its scene, with exceptions logged.</summary>
        public static void Invoke(Component target, Action action)
        {
            string previous = contextScene;
            contextScene = target.gameObject.sceneName == DontDestroyScene ? activeScene : target.gameObject.sceneName;
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[Exception] " + (e is TargetInvocationException ? e.InnerException : e));
            }
            finally
            {
                contextScene = previous;
            }
        }

        /// <summary>Destroys everything and starts again at time 0 (for tests).</summary>
        public static void Reset()
        {
            foreach (GameObject g in objects.ToList())
            {
                DestroyNow(g);
            }
            objects.Clear();
            destroyQueue.Clear();
            coroutines.Clear();
            loadedScenes.Clear();
            hovered.Clear();
            activeScene = contextScene = null;
            Time.time = 0f;
            Mouse(default, false);
            Input.down = Input.up = false;
            Input.key = null;
            QuitRequested = false;
        }

        /// <summary>
        /// The scene is built at once, before this call returns, whereas Unity's
        /// SceneManager.LoadScene finishes loading in the next frame; objects of the new scene are
        /// visible here straight after the call but would not be in Unity.
        /// </summary>
        internal static void LoadScene(string name, bool additive)
        {
            if (!additive)
            {
                foreach (GameObject g in objects.Where(g => g.sceneName != null && g.sceneName != DontDestroyScene && g.transform.parent == null).ToList())
                {
                    DestroyNow(g);
                }
                loadedScenes.Clear();
                activeScene = name;
            }
            loadedScenes.Add(name);
            string previous = contextScene;
            contextScene = name;
            try
            {
                BuildScene?.Invoke(name);
            }
            finally
            {
                contextScene = previous;
            }
        }

        internal static void UnloadScene(string name)
        {
            foreach (GameObject g in objects.Where(g => g.sceneName == name && g.transform.parent == null).ToList())
            {
                DestroyNow(g);
            }
            loadedScenes.Remove(name);
        }

        internal static void Wake(GameObject root)
        {
            foreach (MonoBehaviour behaviour in root.Subtree(true).SelectMany(g => g.components).OfType<MonoBehaviour>().ToList())
            {
                if (!behaviour.awoken)
                {
                    behaviour.awoken = true;
                    // Only Awake is sent; Unity follows Awake with OnEnable for an enabled
                    // behaviour on an active object, and this stub never sends OnEnable or
                    // OnDisable.
                    Send(behaviour, "Awake");
                }
            }
        }

        internal static void Resume(Coroutine coroutine)
        {
            if (coroutine.owner.destroyed)
            {
                coroutine.done = true;
                return;
            }
            Invoke(coroutine.owner, () =>
            {
                coroutine.done = true;
                if (coroutine.routine.MoveNext())
                {
                    coroutine.done = false;
                    coroutine.frame = frameCount;
                    // Only WaitForSeconds delays the resume; any other yielded value, a nested
                    // coroutine included, resumes on the next frame, whereas Unity waits for a
                    // yielded coroutine to finish.
                    coroutine.resumeAt = coroutine.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
                }
            });
        }

        static List<MonoBehaviour> Behaviours() => Objects.SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();

        static bool Runs(MonoBehaviour b) => !b.destroyed && b.awoken && b.enabled && b.gameObject.activeInHierarchy;

        static void SendMouseMessages()
        {
            List<GameObject> over = Objects.Where(g => g.activeInHierarchy && g.components.OfType<BoxCollider2D>().Any(c => c.enabled && c.Contains(Input.mousePosition))).ToList();
            foreach (GameObject left in hovered.Except(over).ToList())
            {
                hovered.Remove(left);
                SendAll(left, "OnMouseExit");
            }
            foreach (GameObject g in over)
            {
                if (hovered.Add(g))
                {
                    SendAll(g, "OnMouseEnter");
                }
                SendAll(g, "OnMouseOver");
            }
        }

        static void SendAll(GameObject target, string message)
        {
            foreach (MonoBehaviour behaviour in target.components.OfType<MonoBehaviour>().ToList())
            {
                if (Runs(behaviour))
                {
                    Send(behaviour, message);
                }
            }
        }

        /// <summary>Calls the script's method of that name, private ones included, if it has one.</summary>
        static void Send(MonoBehaviour behaviour, string message)
        {
            Type type = behaviour.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                method = messages[(type, message)] = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            }
            if (method != null)
            {
                Invoke(behaviour, () => method.Invoke(behaviour, null));
            }
        }

        static void DestroyNow(GameObject target)
        {
            if (target.destroyed)
            {
                return;
            }
            foreach (Transform child in target.transform)
            {
                DestroyNow(child.gameObject);
            }
            foreach (MonoBehaviour behaviour in target.components.OfType<MonoBehaviour>().Where(b => b.awoken))
            {
                // Unity sends OnDisable before OnDestroy to a behaviour that was enabled on an
                // active object; here only OnDestroy is sent.
                Send(behaviour, "OnDestroy");
            }
            target.destroyed = true;
            target.components.ForEach(c => c.destroyed = true);
            target.transform.parent?.children.Remove(target.transform);
            objects.Remove(target);
            hovered.Remove(target);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        /// <summary>
        /// Only the name is held; Unity's Scene also has members such as buildIndex, isLoaded and
        /// GetRootGameObjects.
        /// </summary>
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>
        /// Single: every object of the loaded scenes but the DontDestroyOnLoad ones is destroyed,
        /// then the new scene is built. Additive: the scene is built on top.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) =>
            Host.LoadScene(sceneName, mode == LoadSceneMode.Additive);

        /// <summary>
        /// Unloads at once and returns nothing, whereas Unity's UnloadSceneAsync returns an
        /// AsyncOperation and completes over later frames.
        /// </summary>
        public static void UnloadSceneAsync(string sceneName) => Host.UnloadScene(sceneName);

        /// <summary>The last scene loaded singly.</summary>
        public static Scene GetActiveScene() => new Scene { name = Host.activeScene };
    }
}
