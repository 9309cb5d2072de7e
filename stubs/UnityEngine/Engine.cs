// Stand-in for the Unity engine, written for this project (not Unity's code): scene objects,
// components, the lifecycle and coroutines that the scripts in src/ rely on, and Engine, the small
// driver with which the start (example/) and the tests run a scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>Removes the object at the end of the frame.</summary>
        public static void Destroy(Object obj) => Engine.destroyQueue.Add(obj);

        /// <summary>
        /// Only a GameObject can be copied here, and any other object fails the cast. Unity's
        /// Instantiate also takes a component and copies its whole object.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => (T)(Object)Engine.Clone((GameObject)(Object)original);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public bool activeSelf { get; internal set; } = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            // Every object here gets a RectTransform as its transform. In Unity, a new GameObject
            // has a plain Transform.
            transform = new RectTransform { gameObject = this };
            components.Add(transform);
            Engine.roots.Add(transform);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            activeSelf = value;
            Engine.ActiveChanged(this, was);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => Engine.Tree(this).SelectMany(g => g.components.OfType<T>()).FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            Engine.FillEmpty(component);
            components.Add(component);
            if (Engine.started && activeInHierarchy && component is MonoBehaviour behaviour)
                Engine.Wake(behaviour);
            return component;
        }

        /// <summary>
        /// The primitive is a bare named object in this stub. Unity also gives it a mesh, a
        /// renderer and a collider.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type) => new GameObject(type.ToString());
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent { get => parentTransform; set => SetParent(value); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void SetParent(Transform newParent)
        {
            bool was = gameObject.activeInHierarchy;
            Attach(newParent);
            Engine.ActiveChanged(gameObject, was);
        }

        internal void Attach(Transform newParent)
        {
            (parentTransform?.children ?? Engine.roots).Remove(this);
            (newParent?.children ?? Engine.roots).Add(this);
            parentTransform = newParent;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;
        /// <summary>
        /// Returns nothing in this stub; Unity's StartCoroutine returns a Coroutine.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutine(routine);
    }

    /// <summary>What the host does: start the scene, run frames, press keys.</summary>
    public static class Engine
    {
        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
        internal static bool started;
        static int frameCount;
        public static readonly List<string> Logs = new List<string>();
        public static bool QuitRequested;

        /// <summary>Empties the scene, for a new one.</summary>
        public static void Reset()
        {
            roots.Clear(); destroyQueue.Clear(); coroutines.Clear(); keysUp.Clear();
            lock (Logs) Logs.Clear();
            started = QuitRequested = false;
            frameCount = 0;
            Time.time = 0;
        }

        /// <summary>The objects active in the hierarchy, parents before children.</summary>
        public static IEnumerable<GameObject> ActiveObjects => roots.ToList().Where(r => r.gameObject.activeSelf).SelectMany(r => Tree(r.gameObject));

        internal static IEnumerable<GameObject> Tree(GameObject g, bool all = false) =>
            new[] { g }.Concat(g.transform.children.ToList().Where(c => all || c.gameObject.activeSelf).SelectMany(c => Tree(c.gameObject, all)));

        static List<MonoBehaviour> Behaviours(IEnumerable<GameObject> objects) => objects.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

        /// <summary>Awake and OnEnable for every object active in the hierarchy; Start comes with the first frame.</summary>
        public static void StartScene()
        {
            started = true;
            foreach (var behaviour in Behaviours(ActiveObjects)) Wake(behaviour);
        }

        public static void PressKey(KeyCode key) => keysUp.Add(key);

        /// <summary>One frame, game time advancing by deltaTime.</summary>
        public static void Frame(float deltaTime)
        {
            frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (var behaviour in Behaviours(ActiveObjects).Where(b => b.awoken && !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            // Only Start and Update run each frame. LateUpdate and FixedUpdate, which Unity also
            // calls, are never called here.
            foreach (var behaviour in Behaviours(ActiveObjects).Where(b => b.started)) Call(behaviour, "Update");
            Resume(false);
            Resume(true);
            // Only GameObjects in the queue are removed, so Destroy on a component does nothing
            // here, and OnDestroy is never called. Unity removes a destroyed component and calls
            // OnDestroy.
            foreach (var g in destroyQueue.OfType<GameObject>().Where(g => !g.destroyed).ToList())
            {
                if (g.activeInHierarchy) foreach (var behaviour in Behaviours(Tree(g))) Call(behaviour, "OnDisable");
                (g.transform.parent?.children ?? roots).Remove(g.transform);
                foreach (var o in Tree(g, true)) { o.destroyed = true; o.components.ForEach(c => c.destroyed = true); }
            }
            destroyQueue.Clear();
            keysUp.Clear();
        }

        internal static void Wake(MonoBehaviour behaviour)
        {
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Call(behaviour, "Awake");
            }
            Call(behaviour, "OnEnable");
        }

        internal static void ActiveChanged(GameObject g, bool was)
        {
            if (!started || was == g.activeInHierarchy) return;
            foreach (var behaviour in Behaviours(Tree(g)))
            {
                if (!was) Wake(behaviour);
                else if (behaviour.awoken) Call(behaviour, "OnDisable");
            }
        }

        static void Call(MonoBehaviour behaviour, string method)
        {
            var m = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (m != null) Guard(() => m.Invoke(behaviour, null));
        }

        /// <summary>Runs an action; an exception is logged and the app goes on.</summary>
        internal static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                if (e is TargetInvocationException t) e = t.InnerException;
                Print("Exception: " + e.GetType().Name + ": " + e.Message + " at" + e.StackTrace?.Split('\n')[0]);
            }
        }

        internal static void Print(string message)
        {
            lock (Logs) Logs.Add(message);
            Console.WriteLine(message);
        }

        /// <summary>Fills null List, array and string fields, as Unity's serializer leaves them.</summary>
        internal static void FillEmpty(Component component)
        {
            foreach (var f in SerializedFields(component.GetType()).Where(f => f.GetValue(component) == null))
            {
                if (f.FieldType == typeof(string)) f.SetValue(component, "");
                else if (f.FieldType.IsArray) f.SetValue(component, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(component, Activator.CreateInstance(f.FieldType));
            }
        }

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly) yield return f;
        }

        /// <summary>Copies an object and its children; references into the original point into the copy.</summary>
        internal static GameObject Clone(GameObject original)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var copy = CloneTree(original, null, map);
            foreach (var pair in map.Where(p => p.Key is Component))
                foreach (var f in SerializedFields(pair.Key.GetType()))
                {
                    object value = f.GetValue(pair.Key);
                    // Every UnityEvent in the copy starts empty. Unity keeps the persistent
                    // listeners set in the Inspector and drops only those added in code.
                    if (value is Events.UnityEventBase) value = Activator.CreateInstance(value.GetType());
                    else if (value != null && map.TryGetValue(value, out var mapped)) value = mapped;
                    f.SetValue(pair.Value, value);
                }
            if (started && copy.activeInHierarchy) foreach (var behaviour in Behaviours(Tree(copy))) Wake(behaviour);
            return copy;
        }

        static GameObject CloneTree(GameObject original, Transform parent, Dictionary<object, object> map)
        {
            var copy = new GameObject(parent is null ? original.name + "(Clone)" : original.name) { activeSelf = original.activeSelf };
            if (parent is not null) copy.transform.Attach(parent);
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (var c in original.components.Where(c => c is not Transform))
            {
                var component = (Component)Activator.CreateInstance(c.GetType());
                component.gameObject = copy;
                copy.components.Add(component);
                map[c] = component;
            }
            foreach (var child in original.transform.children) CloneTree(child.gameObject, copy.transform, map);
            return copy;
        }

        class Coroutine
        {
            public MonoBehaviour owner;
            public IEnumerator routine;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public object wait;
            public int frame;
            public float until;
            public bool stopped;
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
        }

        internal static void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in coroutines.Where(c => c.routine == routine)) c.stopped = true;
            coroutines.RemoveAll(c => c.stopped);
        }

        /// <summary>Runs a coroutine to its next yield; a nested IEnumerator runs in its place.</summary>
        static void Step(Coroutine c)
        {
            while (!c.stopped)
            {
                var top = c.stack.Peek();
                bool more = false, failed = true;
                Guard(() => { more = top.MoveNext(); failed = false; });
                if (failed) break;
                if (c.stopped) return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) break;
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.wait = top.Current;
                c.frame = frameCount;
                if (c.wait is WaitForSeconds w) c.until = Time.time + w.seconds;
                return;
            }
            c.stopped = true;
            coroutines.Remove(c);
        }

        static void Resume(bool endOfFrame)
        {
            foreach (var c in coroutines.ToList())
            {
                if (c.stopped || (c.wait is WaitForEndOfFrame) != endOfFrame) continue;
                // Only a destroyed owner ends its coroutines here. Unity also stops them when the
                // owner's object is deactivated.
                if (c.owner.destroyed)
                {
                    coroutines.Remove(c);
                    continue;
                }
                bool ready = c.wait switch
                {
                    null => frameCount > c.frame,
                    WaitForSeconds _ => Time.time >= c.until,
                    WWW www => www.isDone,
                    _ => true,
                };
                if (ready) Step(c);
            }
        }
    }
}
