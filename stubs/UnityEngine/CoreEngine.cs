// Stand-in for the Unity engine's player loop: lifecycle messages, coroutines, cloning and
// destruction, run frame by frame by the host through StandIn. A plain engine replacement.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Component> pendingStart = new List<Component>();
        private static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
        private static readonly List<GameObject> deferred = new List<GameObject>();
        private static readonly Dictionary<(Type, string, bool), MethodInfo> messageCache = new Dictionary<(Type, string, bool), MethodInfo>();
        internal static int assetDepth, deferDepth;

        internal static void Register(GameObject go)
        {
            objects.Add(go);
            if (deferDepth > 0) deferred.Add(go);
        }

        internal static IEnumerable<GameObject> LiveObjects() => objects.Where(o => !o.destroyed).ToArray();

        internal static void Reset()
        {
            // The run ends as play mode does: every object gets OnDisable and OnDestroy, so no
            // script stays subscribed to a static event into the next run.
            foreach (GameObject go in objects.ToArray()) if (!go.destroyed && go.transform.parentRef == null) DestroyNow(go);
            foreach (GameObject go in objects) { go.destroyed = true; foreach (Component c in go.components) c.destroyed = true; }
            objects.Clear(); coroutines.Clear(); pendingStart.Clear(); destroyQueue.Clear(); deferred.Clear();
            assetDepth = deferDepth = 0;
        }

        /// <summary>Builds objects as a scene load does: lifecycle starts once everything exists.</summary>
        internal static void Deferred(Action build)
        {
            deferDepth++;
            try { build(); }
            finally
            {
                if (--deferDepth == 0)
                {
                    GameObject[] batch = deferred.ToArray();
                    deferred.Clear();
                    foreach (GameObject go in batch) if (!go.destroyed) Activate(go);
                }
            }
        }

        internal static MethodInfo FindMessage(Type type, string name, bool withArg)
        {
            if (messageCache.TryGetValue((type, name, withArg), out MethodInfo cached)) return cached;
            MethodInfo found = null;
            for (Type t = type; t != null && found == null && t != typeof(Object); t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && !m.IsGenericMethod && (m.GetParameters().Length == 0 || (withArg && m.GetParameters().Length == 1)));
            return messageCache[(type, name, withArg)] = found;
        }

        internal static void Call(Object target, string name, object arg)
        {
            MethodInfo m = FindMessage(target.GetType(), name, arg != null);
            if (m == null) return;
            try
            {
                object result = m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
                if (result is IEnumerator routine && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        private static bool IsEnabled(Component c) => !(c is Behaviour b) || b.enabled;

        internal static void Awaken(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Call(c, "Awake", null);
                if (c.destroyed) return;
                pendingStart.Add(c);
            }
            if (IsEnabled(c) && !c.enabledNotified && c.gameObject.activeInHierarchy)
            {
                c.enabledNotified = true;
                Call(c, "OnEnable", null);
            }
        }

        private static void Disable(Component c)
        {
            if (!c.enabledNotified) return;
            c.enabledNotified = false;
            Call(c, "OnDisable", null);
        }

        /// <summary>Brings an object and its children in line with their active state. Objects that
        /// become active all get Awake before any of them gets OnEnable (a menu's OnEnable reads
        /// what its child buttons set up in Awake).</summary>
        internal static void Activate(GameObject root)
        {
            if (deferDepth > 0 || root.isAsset || root.destroyed) return;
            var activated = new List<GameObject>();
            foreach (Transform t in root.transform.SelfAndDescendants())
            {
                GameObject go = t.gameObject;
                bool active = go.activeInHierarchy;
                if (active == go.activeState) continue;
                go.activeState = active;
                if (active) activated.Add(go);
                foreach (Component c in go.components.ToArray())
                {
                    if (c.destroyed || !go.activeInHierarchy != !active) continue;
                    if (!active) Disable(c);
                    else if (!c.awoken) { c.awoken = true; Call(c, "Awake", null); if (!c.destroyed) pendingStart.Add(c); }
                }
                if (!active) StopCoroutinesOf(go);
            }
            foreach (GameObject go in activated)
                foreach (Component c in go.components.ToArray())
                    if (!c.destroyed && go.activeInHierarchy) Awaken(c);
        }

        internal static void UpdateEnabled(Behaviour b)
        {
            if (b.gameObject == null || b.gameObject.isAsset || !b.gameObject.activeInHierarchy || deferDepth > 0) return;
            if (b.enabled) Awaken(b);
            else Disable(b);
        }

        internal static void QueueDestroy(Object obj, float delay) => destroyQueue.Add((obj, Time.time + delay));

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform t in go.transform.SelfAndDescendants().Reverse())
                {
                    GameObject g = t.gameObject;
                    foreach (Component c in g.components.ToArray()) { Disable(c); }
                    StopCoroutinesOf(g);
                    foreach (Component c in g.components.ToArray()) { if (c.awoken) Call(c, "OnDestroy", null); c.destroyed = true; }
                    g.destroyed = true;
                    objects.Remove(g);
                }
                go.transform.parentRef?.childList.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                if (c is Transform) return;
                Disable(c);
                if (c is MonoBehaviour mb) StopCoroutines(mb);
                if (c.awoken) Call(c, "OnDestroy", null);
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else
            {
                Call(obj, "OnDestroy", null);
                obj.destroyed = true;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines)
                if (c.owner == (object)owner) c.done = true;
        }

        private static void StopCoroutinesOf(GameObject go)
        {
            foreach (Coroutine c in coroutines)
                if (c.owner.gameObject == (object)go) c.done = true;
        }

        private static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.done = true; return; }
                if (c.done) return;
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) c.done = true;
                    continue;
                }
                object y = top.Current;
                c.waitFor = y;
                c.yieldFrame = Time.frameCount;
                if (y is WaitForSeconds w) c.waitUntil = Time.time + w.seconds;
                else if (y is CustomYieldInstruction) { }
                else if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                return;
            }
        }

        private enum Phase { Fixed, Update, EndOfFrame }

        private static bool Ready(Coroutine c, Phase phase)
        {
            switch (c.waitFor)
            {
                case WaitForFixedUpdate _: return phase == Phase.Fixed;
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame;
                case WaitForSeconds _: return phase == Phase.Update && Time.time >= c.waitUntil - 1e-5f;
                case Coroutine other: return phase == Phase.Update && other.done;
                case AsyncOperation op: return phase == Phase.Update && op.isDone;
                case CustomYieldInstruction custom: return phase == Phase.Update && !custom.keepWaiting;
                default: return phase == Phase.Update && Time.frameCount > c.yieldFrame;
            }
        }

        private static void Resume(Phase phase)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.done && (!c.owner || !c.owner.gameObject.activeInHierarchy)) c.done = true;
                if (!c.done && Ready(c, phase)) Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        /// <summary>Calls a message on the behaviours that run when the pass begins; one enabled or
        /// activated during the pass joins from the next pass on.</summary>
        private static void Broadcast(string message)
        {
            bool Runs(Component c) => !c.destroyed && c.started && IsEnabled(c) && c.gameObject.activeInHierarchy;
            foreach (Component c in objects.ToArray().SelectMany(go => go.components).Where(Runs).ToArray())
                if (Runs(c)) Call(c, message, null);
        }

        private static void RunStarts()
        {
            foreach (Component c in pendingStart.ToArray())
            {
                if (c.destroyed) { pendingStart.Remove(c); continue; }
                if (!c.gameObject.activeInHierarchy || !IsEnabled(c)) continue;
                pendingStart.Remove(c);
                c.started = true;
                Call(c, "Start", null);
            }
        }

        internal static void Frame()
        {
            Time.BeginFrame();
            Input.BeginFrame();
            SceneManager.ProcessOperations();
            RunStarts();
            Time.fixedAccumulator += Time.deltaTime;
            while (Time.fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                Time.fixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixedStep = true;
                Broadcast("FixedUpdate");
                PhysicsWorld.FixedStep();
                Resume(Phase.Fixed);
                Time.inFixedStep = false;
            }
            Broadcast("Update");
            Resume(Phase.Update);
            Broadcast("LateUpdate");
            UI.Graphic.RebuildDirty();
            // OnGUI is called once per frame here, whereas Unity calls it once per GUI event,
            // often several times in one frame.
            Broadcast("OnGUI");
            Resume(Phase.EndOfFrame);
            foreach (var entry in destroyQueue.ToArray())
            {
                if (entry.time > Time.time + 1e-6f) continue;
                destroyQueue.Remove(entry);
                if (entry.obj) DestroyNow(entry.obj);
            }
        }

        /// <summary>Clones an object as Object.Instantiate does: a GameObject with its children and
        /// components, references inside the clone pointing into the clone.</summary>
        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, (Vector3 pos, Quaternion rot)? placement)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)CloneShallow(original);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            foreach (Transform t in source.transform.SelfAndDescendants())
            {
                var go = (GameObject)CloneShallow(t.gameObject);
                map[t.gameObject] = go;
                foreach (Component c in t.gameObject.components)
                {
                    if (c is ISerializationCallbackReceiver r) r.OnBeforeSerialize();
                    var cc = (Component)CloneShallow(c);
                    cc.awoken = cc.started = cc.enabledNotified = false;
                    map[c] = cc;
                }
            }
            foreach (object clone in map.Values.ToArray()) Remap(clone, map);
            var root = (GameObject)map[source];
            root.name = source.name + "(Clone)";
            root.isAsset = false;
            root.transform.parentRef = null;
            foreach (Transform t in root.transform.SelfAndDescendants())
            {
                t.gameObject.isAsset = false;
                t.gameObject.activeState = false;
                t.gameObject.sceneHandle = SceneManager.SceneForNewObjects().handle;
                Register(t.gameObject);
                foreach (Component c in t.gameObject.components)
                    if (c is ISerializationCallbackReceiver r) r.OnAfterDeserialize();
            }
            Transform rt = root.transform;
            if (placement.HasValue)
            {
                rt.parentRef = parent;
                parent?.childList.Add(rt);
                rt.position = placement.Value.pos;
                rt.rotation = placement.Value.rot;
            }
            else if (parent != null)
            {
                Vector3 pos = rt.localPosition;
                Quaternion rot = rt.rotation;
                rt.parentRef = parent;
                parent.childList.Add(rt);
                if (worldSpace) { rt.position = pos; rt.rotation = rot; }
            }
            if (parent == null || !parent.gameObject.isAsset) Activate(root);
            else foreach (Transform t in rt.SelfAndDescendants()) { t.gameObject.isAsset = true; objects.Remove(t.gameObject); }
            return (Object)map[original];
        }

        private static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        private static object CloneShallow(object o)
        {
            object copy = memberwiseClone.Invoke(o, null);
            if (copy is Object uo) uo.instanceId = new Object().instanceId;
            return copy;
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        private static void Remap(object clone, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in Fields(clone.GetType()))
            {
                if (f.FieldType.IsPrimitive || f.FieldType.IsEnum || f.FieldType == typeof(string)) continue;
                object value = f.GetValue(clone);
                object mapped = CloneValue(value, map, 0);
                if (!ReferenceEquals(mapped, value)) f.SetValue(clone, mapped);
            }
        }

        private static object CloneValue(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null || depth > 8) return value;
            if (value is Object) return map.TryGetValue(value, out object m) ? m : value;
            Type type = value.GetType();
            if (value is Array array)
            {
                Type et = type.GetElementType();
                if (et.IsPrimitive || et.IsEnum || et == typeof(string)) return array.Clone();
                Array copy = Array.CreateInstance(et, array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CloneValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) list.Add(CloneValue(item, map, depth + 1));
                return list;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !type.IsPrimitive && !(value is Delegate) && !(value is IDictionary)
                && type.Assembly != typeof(object).Assembly)
            {
                object copy = CloneShallow(value);
                foreach (FieldInfo f in Fields(type))
                    if (!f.FieldType.IsPrimitive && f.FieldType != typeof(string)) f.SetValue(copy, CloneValue(f.GetValue(copy), map, depth + 1));
                return copy;
            }
            return value;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal int yieldFrame;
        internal float waitUntil;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < until - 1e-5f;
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// AsyncOperation here has only isDone; Unity's class also offers progress, priority,
        /// allowSceneActivation and the completed event.
        /// </summary>
        public bool isDone { get; internal set; }
    }

    public static class Time
    {
        public const float FrameStep = 1f / 60f;
        internal static float fixedAccumulator;
        internal static bool inFixedStep;
        public static float time { get; private set; }
        /// <summary>
        /// realtimeSinceStartup advances by the fixed FrameStep each frame in this stub rather than
        /// by wall-clock time as in Unity, so WaitForSecondsRealtime effectively counts frames.
        /// </summary>
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float unscaledDeltaTime => FrameStep;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : FrameStep * timeScale;
        /// <summary>
        /// deltaTime and unscaledDeltaTime are fixed at 1/60 s in this stub, scaled by timeScale
        /// for deltaTime, whereas Unity measures the real length of each frame.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;

        internal static void BeginFrame()
        {
            frameCount++;
            time += FrameStep * timeScale;
            realtimeSinceStartup += FrameStep;
        }

        internal static void Reset()
        {
            time = realtimeSinceStartup = fixedAccumulator = 0;
            frameCount = 0;
            timeScale = 1;
            inFixedStep = false;
        }
    }

    public static class Input
    {
        private static HashSet<string> pressed = new HashSet<string>(), down = new HashSet<string>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        internal static void Press(string button) => pressed.Add(button);
        internal static void SetAxis(string axis, float value) => axes[axis] = value;
        internal static void BeginFrame() { down = pressed; pressed = new HashSet<string>(); }
        internal static void Reset() { pressed.Clear(); down.Clear(); axes.Clear(); }

        /// <summary>
        /// An unknown button gives false here and an unknown axis gives 0, unlike Unity, which
        /// throws an ArgumentException for input that is not set up.
        /// </summary>
        public static bool GetButtonDown(string buttonName) => down.Contains(buttonName);
        /// <summary>
        /// GetAxis returns the raw value in this stub, while Unity smooths keyboard and joystick
        /// axes over time.
        /// </summary>
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);
        public static float GetAxisRaw(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
        public static void ResetInputAxes() { down.Clear(); axes.Clear(); }
    }
}
