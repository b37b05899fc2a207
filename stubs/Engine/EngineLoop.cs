/*
 * Stand-in for the engine's player loop: Time, coroutines and the frame loop that runs every
 * component's lifecycle messages, plus object cloning and destruction. EngineLoop itself is the
 * stand-in's own driver: the host calls Step or Run to advance frames, and Reset for a fresh scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = 1f / 60f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal float resumeAt;
        internal int lastFrame;
        internal bool done;
    }

    public static class EngineLoop
    {
        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<(Object obj, float at)> _pendingDestroy = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();

        internal static void Register(GameObject go) => _objects.Add(go);

        internal static IEnumerable<GameObject> SceneObjects() => _objects.Where(g => g.InScene).ToList();

        /// <summary>Runs the given number of seconds of frames.</summary>
        public static void Run(float seconds, float dt = 1f / 60f)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / dt));
            for (int i = 0; i < frames; i++) Step(dt);
        }

        /// <summary>Advances one frame: Start, FixedUpdate, Update, coroutines, LateUpdate, coroutines waiting for the end of the frame, then pending destroys.</summary>
        public static void Step(float dt = 1f / 60f)
        {
            Time.frameCount++;
            Time.deltaTime = dt;
            Time.time += dt;

            var behaviours = Live().ToList();
            foreach (var b in behaviours)
            {
                if (b.started || !IsLive(b)) continue;
                b.started = true;
                Send(b, "Start");
            }
            // FixedUpdate runs exactly once per Step and nothing here reads Time.fixedDeltaTime.
            // Unity runs FixedUpdate as many times as fixed steps of that length fit in the
            // elapsed time, which can be zero or several times in one frame.
            foreach (var msg in new[] { "FixedUpdate", "Update" })
                foreach (var b in behaviours)
                    if (IsLive(b)) Send(b, msg);
            foreach (var co in _coroutines.ToList()) Resume(co, false);
            foreach (var b in behaviours)
                if (IsLive(b)) Send(b, "LateUpdate");
            foreach (var co in _coroutines.ToList()) Resume(co, true);

            foreach (var (obj, at) in _pendingDestroy.ToList())
            {
                if (at > Time.time) continue;
                _pendingDestroy.Remove((obj, at));
                DestroyNow(obj);
            }
        }

        /// <summary>A fresh scene: destroys every scene object. Time keeps running, as it does across scene loads.</summary>
        public static void Reset()
        {
            foreach (var go in _objects.Where(g => g.InScene && !g.persistent && g.transform.parent == null).ToList()) DestroyNow(go);
            _objects.RemoveAll(g => g.destroyed);
            _pendingDestroy.RemoveAll(p => Object.IsNull(p.obj));
        }

        private static IEnumerable<Behaviour> Live() =>
            SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Behaviour>());

        private static bool IsLive(Behaviour b) => !b.destroyed && b.awoken && b.enabled && b.gameObject.activeInHierarchy && b.gameObject.InScene;

        internal static void Send(Component target, string message)
        {
            var key = (target.GetType(), message);
            if (!_messages.TryGetValue(key, out var method))
            {
                for (var t = target.GetType(); t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                _messages[key] = method;
            }
            if (method == null) return;
            try
            {
                // A Start (or other message) declared as returning IEnumerator is only invoked
                // here, which creates the enumerator without running its body. Unity runs such a
                // Start as a coroutine.
                method.Invoke(target, null);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException ?? ex);
            }
        }

        internal static void Wake(Component c)
        {
            if (!(c is Behaviour b) || b.awoken) return;
            b.awoken = true;
            Send(b, "Awake");
            if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Send(b, "OnEnable");
        }

        private static IEnumerable<Component> Hierarchy(GameObject go) =>
            go.components.ToList().Concat(go.transform.children.ToList().SelectMany(c => Hierarchy(c.gameObject)));

        internal static void Activate(GameObject go)
        {
            foreach (var c in Hierarchy(go).ToList())
            {
                if (!(c is Behaviour b) || b.destroyed || !b.gameObject.activeInHierarchy) continue;
                if (!b.awoken) Wake(b);
                else if (b.enabled) Send(b, "OnEnable");
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in Hierarchy(go).ToList())
            {
                if (!(c is Behaviour b) || !b.awoken || !b.enabled || b.destroyed) continue;
                Send(b, "OnDisable");
                if (b is MonoBehaviour mb) StopCoroutines(mb);
            }
        }

        internal static void DestroyLater(Object obj, float delay)
        {
            if (!Object.IsNull(obj)) _pendingDestroy.Add((obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (var c in go.components.Skip(1).ToList()) DestroyNow(c);
                go.transform.parent?.children.Remove(go.transform);
                go.transform.destroyed = true;
                go.destroyed = true;
                _objects.Remove(go);
                return;
            }
            if (obj is Transform t)
            {
                DestroyNow(t.gameObject);
                return;
            }
            if (obj is Behaviour b && b.awoken && b.gameObject.InScene)
            {
                if (b.enabled && b.gameObject.activeInHierarchy) Send(b, "OnDisable");
                Send(b, "OnDestroy");
                if (b is MonoBehaviour mb) StopCoroutines(mb);
            }
            obj.destroyed = true;
            if (obj is Component comp) comp.gameObject.components.Remove(comp);
        }

        // ----- coroutines -----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, lastFrame = Time.frameCount };
            co.stack.Push(routine);
            _coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co == null) return;
            co.done = true;
            _coroutines.Remove(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in _coroutines.Where(c => c.owner == (object)owner).ToList()) StopCoroutine(co);
        }

        private static void Resume(Coroutine co, bool endOfFrame)
        {
            if (co.done || (co.waitingOn is WaitForEndOfFrame) != endOfFrame || (!endOfFrame && co.lastFrame == Time.frameCount)) return;
            if (Object.IsNull(co.owner) || !co.owner.gameObject.activeInHierarchy)
            {
                StopCoroutine(co);
                return;
            }
            switch (co.waitingOn)
            {
                case WaitForSeconds _ when Time.time < co.resumeAt:
                case Coroutine other when !other.done:
                    return;
            }
            co.lastFrame = Time.frameCount;
            Advance(co);
        }

        private static void Advance(Coroutine co)
        {
            while (co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    StopCoroutine(co);
                    return;
                }
                if (!more)
                {
                    co.stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.waitingOn = current;
                if (current is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
                return;
            }
            StopCoroutine(co);
        }

        // ----- cloning -----

        internal static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            GameObject source = original is Component oc ? oc.gameObject : (GameObject)(Object)original;
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(source, map);
            clone.name = source.name + "(Clone)";
            foreach (var c in map.Values.OfType<Component>().ToList()) Repoint(c, map);

            clone.transform.AttachClone(parent);
            clone.transform.localPosition = source.transform.localPosition;
            clone.transform.localRotation = source.transform.localRotation;
            if (position.HasValue) clone.transform.position = position.Value;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            if (clone.activeInHierarchy) Activate(clone);
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.layer = source.layer;
            go.SetActive(source.activeSelf);
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            if (source.transform is RectTransform srt && go.transform is RectTransform rt) rt.sizeDelta = srt.sizeDelta;
            foreach (var c in source.components.Skip(1))
            {
                // Every field is copied as it stands, private ones included, and plain class
                // objects held in fields stay shared with the original. Only arrays, generic lists
                // and generic dictionaries get new instances, in Repoint. Unity copies through
                // serialization, so it deep-copies serializable fields and does not carry over
                // non-serialized ones.
                var copy = (Component)c.ShallowCopy();
                copy.gameObject = go;
                if (copy is Behaviour b) b.awoken = b.started = false;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.children)
            {
                var childClone = CloneTree(child.gameObject, map);
                childClone.transform.AttachClone(go.transform);
            }
            return go;
        }

        private static void Repoint(Component c, Dictionary<Object, Object> map)
        {
            for (var t = c.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(c);
                    object mapped = MapValue(value, map);
                    if (!ReferenceEquals(mapped, value)) f.SetValue(c, mapped);
                }
            }
        }

        private static object MapValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var m) ? m : o;
                case Array a:
                    var arr = (Array)a.Clone();
                    for (int i = 0; i < arr.Length; i++) arr.SetValue(MapValue(arr.GetValue(i), map), i);
                    return arr;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(MapValue(item, map));
                    return newList;
                case IDictionary dict when value.GetType().IsGenericType:
                    var newDict = (IDictionary)Activator.CreateInstance(value.GetType());
                    foreach (DictionaryEntry e in dict) newDict[e.Key] = MapValue(e.Value, map);
                    return newDict;
                default:
                    return value;
            }
        }
    }
}
