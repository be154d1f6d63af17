// Stand-in for the Unity player's loop (not part of Unity's API surface the scripts call, but what
// the engine does for them): scenes, Awake/Start/Update/OnGUI/OnDestroy, Invoke, coroutines,
// Destroy at the end of the frame, simulated time. host/ and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Player
    {
        class Timer
        {
            public MonoBehaviour owner;
            public MethodInfo method;
            public double due;
            public float repeat;
        }

        internal static List<GameObject> roots = new List<GameObject>();
        static List<Object> destroyQueue = new List<Object>();
        static List<Timer> timers = new List<Timer>();
        static List<Coroutine> coroutines = new List<Coroutine>();
        static int building;
        static string pendingScene;
        internal static double clock;

        /// <summary>Builds the named scene's objects (host/ sets it).</summary>
        public static Action<string> SceneBuilder;
        public static string SceneName { get; private set; }
        public const float TimeStep = 0.02f;

        /// <summary>Runs build with Awake held back, then wakes the new scene's objects.</summary>
        public static void Build(Action build)
        {
            building++;
            try { build(); }
            finally { building--; }
            foreach (GameObject root in roots.ToList()) Awaken(root);
        }

        /// <summary>Takes a hierarchy out of every scene: it is an asset to instantiate.</summary>
        public static GameObject MakePrefab(GameObject go)
        {
            roots.RemoveAll(g => ReferenceEquals(g, go));
            foreach (Transform t in go.GetComponentsInChildren<Transform>(true)) t.gameObject.isPrefab = true;
            return go;
        }

        public static void LoadScene(string name)
        {
            foreach (GameObject root in roots.ToList())
            {
                if (!root.keepOnLoad) QueueDestroy(root);
            }
            ProcessDestroy();
            SceneName = name;
            Build(() => SceneBuilder(name));
            ProcessDestroy();
        }

        /// <summary>Destroys everything, kept objects too, as when the process ends.</summary>
        public static void Reset()
        {
            foreach (GameObject root in roots.ToList()) QueueDestroy(root);
            ProcessDestroy();
            timers.Clear();
            coroutines.Clear();
            pendingScene = null;
            Input.EndFrame();
        }

        internal static void RequestScene(string name) { pendingScene = name; }

        public static void Frame()
        {
            // Each frame advances a fixed 0.02 seconds, so deltaTime and the clock used by timers
            // and coroutines never vary. In Unity, deltaTime is the measured time of the frame.
            Time.deltaTime = TimeStep;
            List<MonoBehaviour> live = Behaviours();
            foreach (MonoBehaviour b in live)
            {
                if (!b.started && Alive(b))
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            foreach (MonoBehaviour b in live)
            {
                if (b.started && Alive(b)) Send(b, "Update");
            }
            RunTimers();
            RunCoroutines();
            GUI.Labels.Clear();
            // OnGUI runs once per frame here. Unity calls OnGUI several times per frame, once for
            // each GUI event such as layout, repaint and input.
            foreach (MonoBehaviour b in Behaviours())
            {
                if (b.started) Send(b, "OnGUI");
            }
            Input.EndFrame();
            ScreenCapture.EndFrame();
            ProcessDestroy();
            if (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                LoadScene(name);
            }
            clock += TimeStep;
        }

        public static void Run(float seconds)
        {
            for (int i = 0; i < Math.Round(seconds / TimeStep); i++) Frame();
        }

        static bool Alive(MonoBehaviour b)
        {
            return !b.destroyed && b.enabled && !b.gameObject.isPrefab && b.gameObject.activeInHierarchy;
        }

        static List<MonoBehaviour> Behaviours()
        {
            return SceneObjects(false).SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => b.enabled).ToList();
        }

        /// <summary>The objects of the loaded scenes, depth first in child order.</summary>
        internal static IEnumerable<GameObject> SceneObjects(bool includeInactive)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject root in roots.ToList())
            {
                list.AddRange(root.GetComponentsInChildren<Transform>(includeInactive).Select(t => t.gameObject));
            }
            return list.Where(g => !g.destroyed);
        }

        internal static void Awaken(GameObject go)
        {
            if (building > 0 || go.isPrefab || !go.activeInHierarchy) return;
            foreach (MonoBehaviour b in go.GetComponentsInChildren<MonoBehaviour>())
            {
                if (!b.awoken)
                {
                    b.awoken = true;
                    Send(b, "Awake");
                }
            }
        }

        static MethodInfo FindMethod(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        static void Send(MonoBehaviour b, string message)
        {
            MethodInfo m = FindMethod(b.GetType(), message);
            if (m != null) Call(b, m);
        }

        static void Call(MonoBehaviour b, MethodInfo m)
        {
            try { m.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float time, float repeat)
        {
            MethodInfo m = FindMethod(owner.GetType(), methodName);
            if (m == null)
            {
                Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }
            timers.Add(new Timer { owner = owner, method = m, due = clock + time - 1e-6, repeat = repeat });
        }

        static void RunTimers()
        {
            foreach (Timer t in timers.ToList())
            {
                if (t.owner.destroyed)
                {
                    timers.Remove(t);
                }
                else if (clock >= t.due)
                {
                    if (t.repeat > 0) t.due += t.repeat;
                    else timers.Remove(t);
                    Call(t.owner, t.method);
                }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext())
                {
                    c.done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                c.done = true;
                return;
            }
            WaitForSeconds wait = c.routine.Current as WaitForSeconds;
            // Any yielded value other than WaitForSeconds resumes on the next frame. So yielding a
            // Coroutine does not wait for it to finish, as it does in Unity.
            c.resumeAt = (float)(wait != null ? clock + wait.seconds - 1e-6 : clock + 1e-6);
        }

        static void RunCoroutines()
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                if (!c.done && !(c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) && clock >= c.resumeAt) Advance(c);
                if (c.done || c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) coroutines.Remove(c);
            }
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!ReferenceEquals(obj, null)) destroyQueue.Add(obj);
        }

        static void ProcessDestroy()
        {
            while (destroyQueue.Count > 0)
            {
                List<Object> list = destroyQueue.ToList();
                destroyQueue.Clear();
                foreach (Object o in list)
                {
                    if (o.destroyed) continue;
                    GameObject go = o as GameObject;
                    if (go != null)
                    {
                        DestroyTree(go);
                        if (go.transform.parentRef != null) go.transform.parentRef.children.RemoveAll(c => ReferenceEquals(c, go.transform));
                        roots.RemoveAll(g => ReferenceEquals(g, go));
                    }
                    else
                    {
                        Component c = (Component)o;
                        DestroyComponent(c);
                        c.gameObject.components.RemoveAll(x => ReferenceEquals(x, c));
                    }
                }
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform) DestroyTree(child.gameObject);
            foreach (Component c in go.components.ToList()) DestroyComponent(c);
            go.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null && b.awoken) Send(b, "OnDestroy");
            c.destroyed = true;
        }
    }

    public static class Time
    {
        public static float deltaTime = Player.TimeStep;
    }

    public enum KeyCode { None = 0, Escape = 27 }

    /// <summary>Set by host/ for one frame: mouse button 0, its position, the Escape key.</summary>
    public static class Input
    {
        static bool down, up, escape;
        public static Vector3 mousePosition;

        /// <summary>
        /// Only mouse button 0 can read true here. Unity also reports the other mouse buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && down; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && up; }
        /// <summary>
        /// Only Escape can be down here, and every other key gives false. Unity reports every key.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) { return key == KeyCode.Escape && escape; }

        public static void Press(Vector3 position) { mousePosition = position; down = true; }
        public static void Move(Vector3 position) { mousePosition = position; }
        public static void Release() { up = true; }
        public static void PressEscape() { escape = true; }

        internal static void EndFrame() { down = up = escape = false; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Takes effect at the end of the frame.</summary>
        public static void LoadScene(string sceneName) { Player.RequestScene(sceneName); }
    }
}

namespace UnityEngine
{
    /// <summary>The prefabs host/ registered, by path.</summary>
    public static class Resources
    {
        static System.Collections.Generic.Dictionary<string, Object> assets = new System.Collections.Generic.Dictionary<string, Object>();

        public static void Register(string path, GameObject prefab) { assets[path] = Player.MakePrefab(prefab); }

        public static T Load<T>(string path) where T : Object
        {
            Object asset;
            // Only GameObject prefabs registered by host/ can be found here, so loading a
            // TextAsset or any other asset type always gives null. Unity loads any asset type from
            // Resources folders.
            return assets.TryGetValue(path, out asset) ? asset as T : null;
        }
    }
}
