// Stand-in for the Unity engine: objects, the Transform hierarchy, components and the
// MonoBehaviour lifecycle, called by reflection as the engine calls it. Nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        /// <summary>Destroys at once: OnDisable, then OnDestroy, for every component below.</summary>
        public static void Destroy(Object target)
        {
            // target == null is a plain reference test here, because this stub does not overload
            // ==; Unity's Object does, so a destroyed object compares equal to null there. Unity
            // also delays the destruction until after the current Update loop, while this stub
            // destroys at once.
            if (target == null || target.destroyed) return;
            if (target is GameObject gameObject) gameObject.DestroyTree();
            else if (target is Component component) component.Remove();
            target.destroyed = true;
        }

        public static T FindObjectOfType<T>() where T : Object => FindFirstObjectByType<T>();

        /// <summary>The first component of the type on a live object that is active in the hierarchy.</summary>
        public static T FindFirstObjectByType<T>() where T : Object =>
            GameObject.live.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().FirstOrDefault();
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public string tag = "Untagged";
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>A Transform type among the components, such as RectTransform, becomes the object's transform.</summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            live.Add(this);
            transform = (Transform)Activator.CreateInstance(components.FirstOrDefault(typeof(Transform).IsAssignableFrom) ?? typeof(Transform));
            transform.gameObject = this;
            this.components.Add(transform);
            foreach (Type type in components.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(type);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>On an active object Awake and OnEnable run at once; on an inactive one they wait.</summary>
        public Component AddComponent(Type type)
        {
            // This stub makes no check for DisallowMultipleComponent or RequireComponent. Unity
            // refuses a second component of a DisallowMultipleComponent type and adds the
            // components that RequireComponent names.
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            component.Refresh();
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children) child.gameObject.Collect(found, includeInactive);
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            RefreshTree();
        }

        internal void RefreshTree()
        {
            foreach (Component component in components.ToArray()) component.Refresh();
            foreach (Transform child in transform.children.ToArray()) child.gameObject.RefreshTree();
        }

        internal void DestroyTree()
        {
            foreach (Transform child in transform.children.ToArray()) Destroy(child.gameObject);
            foreach (Component component in components.ToArray()) component.Remove();
            transform.SetParent(null);
            live.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);

        /// <summary>Brings the lifecycle in line with whether the object is active in the hierarchy.</summary>
        internal virtual void Refresh() { }

        internal virtual void Remove()
        {
            gameObject.components.Remove(this);
            destroyed = true;
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public void SetParent(Transform value)
        {
            parent?.children.Remove(this);
            parent = value;
            value?.children.Add(this);
            gameObject.RefreshTree();
        }

        /// <summary>Finds a descendant by a path of names separated by '/'.</summary>
        public Transform Find(string path)
        {
            Transform found = this;
            foreach (string part in path.Split('/'))
                if ((found = found?.children.FirstOrDefault(child => child.gameObject.name == part)) == null) return null;
            return found;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting enabled only stores the flag in this stub, so no OnEnable or OnDisable is sent.
        /// Unity sends them when a behaviour on an active object is enabled or disabled.
        /// </summary>
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && !destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly List<MonoBehaviour> all = new List<MonoBehaviour>();
        internal readonly List<Coroutine> routines = new List<Coroutine>();
        internal bool started;
        bool awoken, onEnabled;

        protected MonoBehaviour() { all.Add(this); }

        internal override void Refresh()
        {
            if (destroyed) return;
            if (!awoken && gameObject.activeInHierarchy) { awoken = true; Send("Awake"); }
            if (isActiveAndEnabled == onEnabled) return;
            onEnabled = !onEnabled;
            if (!onEnabled) StopAllCoroutines();
            Send(onEnabled ? "OnEnable" : "OnDisable");
        }

        internal override void Remove()
        {
            if (onEnabled) { onEnabled = false; StopAllCoroutines(); Send("OnDisable"); }
            if (awoken) Send("OnDestroy");
            all.Remove(this);
            base.Remove();
        }

        /// <summary>Calls the method of that name, public or not, as the engine sends its messages.</summary>
        internal void Send(string message)
        {
            var key = (GetType(), message);
            if (!messages.TryGetValue(key, out MethodInfo method))
                messages[key] = method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            method?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        /// <summary>Runs the routine at once up to its first yield; an inactive object starts none.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // On an inactive object this stub returns null without any message, while Unity logs
            // an error in that case.
            if (!isActiveAndEnabled) return null;
            var coroutine = new Coroutine(this, routine);
            routines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine) { routine?.Stop(); }
        public void StopAllCoroutines() { foreach (Coroutine routine in routines.ToArray()) routine.Stop(); }
    }

    public sealed class Coroutine
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        Coroutine awaited;
        float resumeAt;
        internal int steppedFrame = -1;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Stop()
        {
            done = true;
            owner.routines.Remove(this);
        }

        /// <summary>
        /// Resumes the innermost routine. A yielded IEnumerator runs nested at once, a Coroutine is
        /// waited for, WaitForSecondsRealtime waits on unscaled time, anything else waits a frame.
        /// </summary>
        internal void Step()
        {
            steppedFrame = Time.frameCount;
            while (!done)
            {
                if (awaited != null && !awaited.done || Time.unscaledTime < resumeAt) return;
                awaited = null;
                IEnumerator top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                    if (stack.Count == 0) Stop();
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested: stack.Push(nested); break;
                    case Coroutine other: awaited = other; break;
                    case WaitForSecondsRealtime wait: resumeAt = Time.unscaledTime + wait.waitTime; return;
                    default: return;
                }
            }
        }
    }

    public sealed class WaitForSecondsRealtime
    {
        public float waitTime { get; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
    }
}
