// Stand-in for the game engine (UnityEngine): objects, components, the behaviours' life cycle and
// the frame loop that the host drives. A plain stand-in that lets the scripts run; not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    /// <summary>
    /// Equality is not overridden here, so a destroyed object still compares unequal to null,
    /// unlike Unity, where it compares equal.
    /// </summary>
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Destruction happens at once here and only for a GameObject: its behaviours get OnDisable
        /// but never OnDestroy, and a component passed in is left as it is, while Unity destroys
        /// components too, calls OnDestroy and waits for the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                go.SetActive(false);
                foreach (var child in go.transform.children.ToArray())
                    Destroy(child.gameObject);
                Engine.objects.Remove(go);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj != null)
                Destroy(obj);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().FirstOrDefault();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;
        public string tag = "Untagged";
        public Transform transform { get; }

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.objects.Add(this);
        }

        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy)
                Propagate(!was);
        }

        internal void Propagate(bool on)
        {
            foreach (var b in components.OfType<Behaviour>().ToArray())
                b.Activate(on);
            foreach (var child in transform.children.ToArray())
                if (child.gameObject.activeSelf)
                    child.gameObject.Propagate(on);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            if (c is Behaviour b && activeInHierarchy)
                b.Activate(true);
            return c;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Vector3 localEulerAngles;

        public Transform parent
        {
            get => parentTransform;
            // The local position is kept, so the world position moves with the new parent, while
            // Unity's parent setter keeps the world position.
            set
            {
                bool was = gameObject.activeInHierarchy;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                if (was != gameObject.activeInHierarchy)
                    gameObject.Propagate(!was);
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            return children[index];
        }

        // The scale of this transform and all its parents together.
        internal Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 position
        {
            // localEulerAngles is ignored here, so a rotated parent does not turn its children's
            // positions as it does in Unity.
            get => parent == null ? localPosition : parent.position + Vector3.Scale(parent.lossyScale, localPosition);
            set
            {
                if (parent == null)
                {
                    localPosition = value;
                    return;
                }
                Vector3 s = parent.lossyScale, d = value - parent.position;
                localPosition = new Vector3(s.x == 0 ? 0 : d.x / s.x, s.y == 0 ? 0 : d.y / s.y, s.z == 0 ? 0 : d.z / s.z);
            }
        }
    }

    public class Behaviour : Component
    {
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private bool isEnabled = true;
        internal bool awoken, started;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                if (awoken && gameObject.activeInHierarchy)
                    Call(value ? "OnEnable" : "OnDisable");
            }
        }

        internal void Activate(bool on)
        {
            if (on && !awoken)
            {
                awoken = true;
                Call("Awake");
            }
            if (isEnabled && awoken)
                Call(on ? "OnEnable" : "OnDisable");
        }

        // Calls the script's method of that name, private or not, when it has one.
        internal void Call(string method)
        {
            var key = (GetType(), method);
            if (!methods.TryGetValue(key, out var info))
                methods[key] = info = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try
            {
                info?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { owner = this, routine = routine };
            Engine.coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            routine.done = true;
        }

        public void Invoke(string methodName, float time)
        {
            Engine.invokes.Add((this, methodName, Time.time + time));
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        private float wakeTime;
        private int lastFrame = -1;
        internal bool done;

        internal void Step()
        {
            if (done || lastFrame == Time.frameCount || Time.time < wakeTime)
                return;
            lastFrame = Time.frameCount;
            // Any yielded value other than WaitForSeconds, a nested coroutine included, only waits
            // one frame here, while Unity waits for a nested coroutine to finish.
            if (!routine.MoveNext())
                done = true;
            else if (routine.Current is WaitForSeconds wait)
                wakeTime = Time.time + wait.seconds;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>
    /// The host's side of the engine: runs whole frames at a fixed step and unloads the scene.
    /// </summary>
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour owner, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();

        private static List<MonoBehaviour> Behaviours()
        {
            return objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<MonoBehaviour>().Where(b => b.enabled && b.awoken).ToList();
        }

        // One frame: pending Starts, Update, due Invokes, coroutines, LateUpdate, then tweens.
        public static void Frame()
        {
            Time.unscaledDeltaTime = FrameTime;
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.timeSinceLevelLoad += Time.deltaTime;
            Time.frameCount++;
            foreach (var b in Behaviours().Where(b => !b.started))
            {
                b.started = true;
                b.Call("Start");
            }
            foreach (var b in Behaviours())
                b.Call("Update");
            foreach (var due in invokes.Where(i => i.time <= Time.time).ToList())
            {
                invokes.Remove(due);
                if (objects.Contains(due.owner.gameObject))
                    due.owner.Call(due.method);
            }
            // Coroutines of an inactive object keep running here, while Unity stops all coroutines
            // of a GameObject when it is deactivated.
            foreach (var c in coroutines.ToList())
                if (objects.Contains(c.owner.gameObject))
                    c.Step();
            coroutines.RemoveAll(c => c.done);
            foreach (var b in Behaviours())
                b.Call("LateUpdate");
            DG.Tweening.Tween.StepAll(Time.deltaTime, Time.unscaledDeltaTime);
            Input.held.Clear();
        }

        // Runs as many whole frames as fit in the given number of seconds.
        public static void Run(float seconds)
        {
            for (int i = (int)Math.Round(seconds / FrameTime); i > 0; i--)
                Frame();
        }

        // Destroys every object and drops tweens, coroutines and invokes; time, input and the prefs
        // cache start anew, so a reload is a new launch.
        public static void Unload()
        {
            foreach (var b in Behaviours())
                b.Call("OnDisable");
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            DG.Tweening.Tween.active.Clear();
            Time.timeScale = 1f;
            Time.time = Time.timeSinceLevelLoad = Time.deltaTime = Time.unscaledDeltaTime = 0f;
            Time.frameCount = 0;
            Input.held.Clear();
            PlayerPrefs.cache = null;
            Application.isQuitting = false;
        }
    }

    public static class Time
    {
        public static float timeScale = 1f;
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float timeSinceLevelLoad { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode
    {
        Escape
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        // For the host: the key is down during the next frame.
        public static void Hold(KeyCode key)
        {
            held.Add(key);
        }
    }
}
