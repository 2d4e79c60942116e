// Stand-in for the Unity engine's player loop: the scene registry, the order of the messages
// (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy, OnApplication*),
// coroutines and their yield instructions, Invoke, end-of-frame Destroy, scene (re)building and
// Instantiate's clone. `Engine` is the stand-in's own entry point for the player program and tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // Components of the stand-in that the loop advances (physics bodies, animators ...).
    internal interface IEngineFixedStep { void FixedStep(float dt); }

    internal interface IEngineFrameStep { void FrameStep(float dt); }

    // Stand-in components that set themselves up once added to an object (a root canvas sizes itself).
    internal interface IEngineAdded { void Added(); }

    public static class Engine
    {
        private static readonly List<GameObject> sceneObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<(Object target, float time)> pendingDestroys = new List<(Object, float)>();
        private static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        private static readonly List<(int frame, Action action)> nextFrameActions = new List<(int, Action)>();
        private static int assetDepth;
        private static int deferDepth;
        private static float fixedAccumulator;
        private static bool sceneLoadPending;
        private static bool launchFocusSent;
        private static Action sceneBuilder;

        /// <summary>Builds the scene (the player's part); called again by SceneManager.LoadScene.</summary>
        public static Action SceneBuilder
        {
            get { return sceneBuilder; }
            set { sceneBuilder = value; }
        }

        /// <summary>True once Application.Quit was called.</summary>
        public static bool QuitRequested { get; internal set; }

        internal static bool CreatingAsset { get { return assetDepth > 0; } }

        /// <summary>Builds objects as prefab assets: outside the scene, receiving no messages.</summary>
        public static T CreateAsset<T>(Func<T> build)
        {
            assetDepth++;
            try { return build(); }
            finally { assetDepth--; }
        }

        /// <summary>Builds the scene the way a scene file loads: every Awake/OnEnable after all objects exist.</summary>
        public static void BuildScene()
        {
            deferDepth++;
            try { sceneBuilder?.Invoke(); }
            finally { deferDepth--; }
            WakeAll();
        }

        /// <summary>Removes every scene object and all state, as before the program started.</summary>
        public static void Reset()
        {
            foreach (GameObject go in sceneObjects.Where(g => g.transform.parent == null).ToList()) DestroyNow(go);
            sceneObjects.Clear();
            behaviours.Clear();
            pendingDestroys.Clear();
            invokes.Clear();
            lock (nextFrameActions) nextFrameActions.Clear();
            Coroutines.Clear();
            sceneLoadPending = false;
            launchFocusSent = false;
            QuitRequested = false;
            fixedAccumulator = 0f;
            Time.Reset();
            Resources.ClearCache();
        }

        internal static IEnumerable<GameObject> SceneObjects() { return sceneObjects.Where(g => !g.destroyed).ToList(); }

        internal static int RootIndex(Transform t)
        {
            return sceneObjects.Where(g => g.transform.parent == null).ToList().IndexOf(t.gameObject);
        }

        internal static void Register(GameObject go) { sceneObjects.Add(go); }

        internal static Component CreateComponentInstance(Type type)
        {
            if (type.IsAbstract) throw new ArgumentException("Cannot add the abstract component " + type.Name);
            return (Component)Inspector.NewInstance(type);
        }

        internal static void ComponentAdded(Component c)
        {
            if (c.gameObject.isAsset) return;
            if (c is MonoBehaviour mb)
            {
                behaviours.Add(mb);
                if (deferDepth == 0 && c.gameObject.activeInHierarchy) Wake(mb);
            }
        }

        private static void Wake(MonoBehaviour mb)
        {
            if (mb.destroyed || !mb.gameObject.activeInHierarchy) return;
            if (!mb.awakeCalled)
            {
                mb.awakeCalled = true;
                Messages.Send(mb, "Awake");
            }
            if (mb.enabled && !mb.enabledCalled && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.enabledCalled = true;
                Messages.Send(mb, "OnEnable");
            }
        }

        private static void WakeAll()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.destroyed && mb.gameObject.activeInHierarchy) Wake(mb);
            }
            foreach (GameObject go in sceneObjects.ToArray()) go.wasActiveInHierarchy = go.activeInHierarchy;
        }

        internal static void RefreshActivation(GameObject go)
        {
            if (go.isAsset || go.destroyed) return;
            var changed = new List<(GameObject go, bool active)>();
            Collect(go.transform, changed);
            if (deferDepth > 0) return;
            foreach (var (g, active) in changed)
            {
                foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToArray())
                {
                    if (active) Wake(mb);
                    else Sleep(mb);
                }
            }
        }

        private static void Collect(Transform t, List<(GameObject, bool)> changed)
        {
            GameObject g = t.gameObject;
            bool now = g.activeInHierarchy;
            if (now != g.wasActiveInHierarchy)
            {
                g.wasActiveInHierarchy = now;
                changed.Add((g, now));
            }
            foreach (Transform c in t.children.ToArray()) Collect(c, changed);
        }

        private static void Sleep(MonoBehaviour mb)
        {
            Coroutines.StopAll(mb);
            if (mb.enabledCalled)
            {
                mb.enabledCalled = false;
                Messages.Send(mb, "OnDisable");
            }
        }

        internal static void RefreshEnabled(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || b.gameObject == null || b.gameObject.isAsset || deferDepth > 0) return;
            if (!b.gameObject.activeInHierarchy || !behaviours.Contains(mb)) return;
            if (b.enabled) Wake(mb);
            else if (mb.enabledCalled)
            {
                mb.enabledCalled = false;
                Messages.Send(mb, "OnDisable");
            }
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            // An asset passed to Destroy is ignored silently here, whereas Unity refuses to
            // destroy an asset and logs an error.
            if (IsAssetObject(obj)) return;
            pendingDestroys.Add((obj, Time.time + t));
        }

        private static bool IsAssetObject(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            return go != null && go.isAsset;
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null || obj.destroyed) return;
            // A Transform passed in destroys its whole GameObject here, whereas Unity refuses to
            // destroy a Transform component and logs an error asking for the GameObject instead.
            if (obj is GameObject go) DestroyGameObject(go);
            else if (obj is Transform tr) DestroyGameObject(tr.gameObject);
            else if (obj is Component c) DestroyComponent(c);
            else obj.destroyed = true;
        }

        private static void DestroyGameObject(GameObject go)
        {
            var all = new List<GameObject>();
            Gather(go.transform, all);
            foreach (GameObject g in all)
            {
                foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToArray())
                {
                    Coroutines.StopAll(mb);
                    if (mb.enabledCalled)
                    {
                        mb.enabledCalled = false;
                        Messages.Send(mb, "OnDisable");
                    }
                }
            }
            foreach (GameObject g in all)
            {
                foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToArray())
                {
                    if (mb.awakeCalled) Messages.Send(mb, "OnDestroy");
                }
            }
            if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
            foreach (GameObject g in all)
            {
                foreach (Component c in g.components)
                {
                    c.destroyed = true;
                    if (c is MonoBehaviour mb) { behaviours.Remove(mb); invokes.RemoveAll(i => i.Target == mb); }
                }
                g.destroyed = true;
                sceneObjects.Remove(g);
            }
        }

        private static void Gather(Transform t, List<GameObject> all)
        {
            all.Add(t.gameObject);
            foreach (Transform c in t.children.ToArray()) Gather(c, all);
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                Coroutines.StopAll(mb);
                if (mb.enabledCalled) { mb.enabledCalled = false; Messages.Send(mb, "OnDisable"); }
                if (mb.awakeCalled) Messages.Send(mb, "OnDestroy");
                behaviours.Remove(mb);
                invokes.RemoveAll(i => i.Target == mb);
            }
            c.gameObject?.components.Remove(c);
            c.destroyed = true;
        }

        private sealed class InvokeEntry
        {
            public MonoBehaviour Target;
            public string Method;
            public float Due;
            public float Repeat;
        }

        internal static void AddInvoke(MonoBehaviour mb, string method, float delay, float repeat)
        {
            invokes.Add(new InvokeEntry { Target = mb, Method = method, Due = Time.time + delay, Repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour mb, string method)
        {
            invokes.RemoveAll(i => i.Target == mb && (method == null || i.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour mb, string method)
        {
            return invokes.Any(i => i.Target == mb && (method == null || i.Method == method));
        }

        /// <summary>Sends an application message (OnApplicationPause, OnApplicationFocus, OnApplicationQuit) to every awake behaviour.</summary>
        public static void SendApplicationMessage(string message, params object[] args)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.destroyed && mb.awakeCalled && mb.gameObject.activeInHierarchy) Messages.Send(mb, message, args);
            }
        }

        internal static void RequestSceneLoad() { sceneLoadPending = true; }

        /// <summary>Runs an action on the main thread in a later frame, after Update (callable from any thread).</summary>
        internal static void RunNextFrame(Action action)
        {
            lock (nextFrameActions) nextFrameActions.Add((Time.frameCount, action));
        }

        private static void RunDeferredActions()
        {
            List<Action> due;
            lock (nextFrameActions)
            {
                due = nextFrameActions.Where(a => a.frame < Time.frameCount).Select(a => a.action).ToList();
                nextFrameActions.RemoveAll(a => a.frame < Time.frameCount);
            }
            foreach (Action action in due)
            {
                try { action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>Runs one frame of the player loop, deltaTime seconds long.</summary>
        public static void Step(float deltaTime)
        {
            Time.BeginFrame(deltaTime);
            Input.BeginFrame();

            fixedAccumulator += Time.deltaTime;
            int steps = 0;
            // A frame runs at most ten fixed steps, and any time still left after the tenth is
            // dropped; Unity limits the catch-up by Time.maximumDeltaTime instead of by a count.
            while (fixedAccumulator >= Time.fixedDeltaTime && steps < 10)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                steps++;
                Time.AdvanceFixed();
                Time.inFixedTimeStep = true;
                ForEachActive(mb => Messages.Send(mb, "FixedUpdate"), needsStart: true, message: "FixedUpdate");
                foreach (GameObject go in sceneObjects.ToArray())
                {
                    if (!go.destroyed && go.activeInHierarchy)
                    {
                        foreach (var step in go.components.OfType<IEngineFixedStep>().ToArray()) step.FixedStep(Time.fixedDeltaTime);
                    }
                }
                Time.inFixedTimeStep = false;
                Coroutines.Resume(Coroutines.Phase.FixedUpdate);
            }
            if (steps == 10) fixedAccumulator = 0f;

            // Start runs only after this frame's fixed steps, and FixedUpdate needs startCalled,
            // so a new behaviour gets no FixedUpdate in its first frame; in Unity, Start comes
            // before the first FixedUpdate.
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.destroyed && !mb.startCalled && mb.awakeCalled && mb.enabled && mb.gameObject.activeInHierarchy)
                {
                    mb.startCalled = true;
                    Messages.Send(mb, "Start");
                }
            }

            // The application gains focus once, as it starts.
            if (!launchFocusSent)
            {
                launchFocusSent = true;
                SendApplicationMessage("OnApplicationFocus", true);
            }

            ForEachActive(mb => Messages.Send(mb, "Update"), needsStart: true, message: "Update");

            foreach (InvokeEntry inv in invokes.ToArray())
            {
                if (inv.Due > Time.time || !invokes.Contains(inv)) continue;
                if (inv.Repeat > 0f) inv.Due += inv.Repeat;
                else invokes.Remove(inv);
                if (inv.Target.destroyed) continue;
                if (Messages.Find(inv.Target.GetType(), inv.Method, 0) == null)
                {
                    Debug.LogError("Trying to Invoke method: " + inv.Target.GetType().Name + "." + inv.Method + " couldn't be called.");
                    continue;
                }
                Messages.Send(inv.Target, inv.Method);
            }

            RunDeferredActions();

            Coroutines.Resume(Coroutines.Phase.Update);

            ForEachActive(mb => Messages.Send(mb, "LateUpdate"), needsStart: true, message: "LateUpdate");

            foreach (GameObject go in sceneObjects.ToArray())
            {
                if (!go.destroyed && go.activeInHierarchy)
                {
                    foreach (var step in go.components.OfType<IEngineFrameStep>().ToArray()) step.FrameStep(Time.deltaTime);
                }
            }

            Coroutines.Resume(Coroutines.Phase.EndOfFrame);

            foreach (var entry in pendingDestroys.ToArray())
            {
                if (entry.time <= Time.time)
                {
                    pendingDestroys.Remove(entry);
                    DestroyNow(entry.target);
                }
            }

            if (sceneLoadPending)
            {
                sceneLoadPending = false;
                foreach (GameObject go in sceneObjects.Where(g => g.transform.parent == null && !g.dontDestroyOnLoad).ToList()) DestroyNow(go);
                pendingDestroys.Clear();
                // The count goes up on every load here, whereas Unity's SceneManager.sceneCount
                // gives the number of scenes currently loaded, which stays at one after a
                // single-mode load.
                SceneManager.sceneCount++;
                BuildScene();
            }
        }

        private static void ForEachActive(Action<MonoBehaviour> call, bool needsStart, string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.destroyed || !mb.enabled || (needsStart && !mb.startCalled)) continue;
                if (!mb.gameObject.activeInHierarchy) continue;
                if (!Messages.Has(mb, message)) continue;
                call(mb);
            }
        }

        internal static void WakeClone(List<GameObject> created)
        {
            if (created[0].isAsset) return;
            foreach (GameObject go in created)
            {
                Register(go);
                foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>()) behaviours.Add(mb);
            }
            foreach (GameObject go in created) go.wasActiveInHierarchy = go.activeInHierarchy;
            if (deferDepth > 0) return;
            foreach (GameObject go in created)
            {
                if (!go.activeInHierarchy) continue;
                foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray()) Wake(mb);
            }
        }
    }

    // Instantiate: clones a hierarchy and its components' serialized fields, remapping references
    // that point inside the clone to the cloned objects.
    internal static class Cloner
    {
        public static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = original.CloneAsset();
                copy.destroyed = false;
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            var created = new List<GameObject>();
            GameObject root = CloneObject(source, map, created);
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
            }
            root.name = source.name + "(Clone)";

            if (position.HasValue)
            {
                if (parent != null) root.transform.SetParent(parent, false);
                root.transform.position = position.Value;
                root.transform.rotation = rotation ?? Quaternion.identity;
            }
            else if (parent != null)
            {
                if (worldPositionStays)
                {
                    root.transform.position = source.transform.position;
                    root.transform.rotation = source.transform.rotation;
                }
                root.transform.SetParent(parent, worldPositionStays);
                if (!worldPositionStays && root.transform is RectTransform rt) rt.anchoredPosition = ((RectTransform)source.transform).anchoredPosition;
            }
            else if (source.transform.parent != null)
            {
                root.transform.position = source.transform.position;
                root.transform.rotation = source.transform.rotation;
            }

            Engine.WakeClone(created);
            return original is GameObject ? root : map[original];
        }

        private static GameObject CloneObject(GameObject source, Dictionary<Object, Object> map, List<GameObject> created)
        {
            var go = new GameObject(source.name, source.transform is RectTransform, register: false);
            created.Add(go);
            go.tag = source.tag;
            go.layer = source.layer;
            go.activeSelfValue = source.activeSelfValue;
            go.isStatic = source.isStatic;
            map[source] = go;
            map[source.transform] = go.transform;
            CopyFields(source.transform, go.transform, map);
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component clone = Engine.CreateComponentInstance(c.GetType());
                clone.Attach(go);
                go.components.Add(clone);
                map[c] = clone;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childClone = CloneObject(child.gameObject, map, created);
                childClone.transform.SetParentRaw(go.transform);
            }
            return go;
        }

        private static bool IsEngineType(Type t) { return t.Assembly == typeof(Object).Assembly; }

        public static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            for (Type t = source.GetType(); t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                bool engine = IsEngineType(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) continue;
                    if (!engine && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    if (t == typeof(MonoBehaviour)) continue;
                    if (!Serializable(f.FieldType, engine)) continue;
                    f.SetValue(target, CopyValue(f.GetValue(source), map, 0));
                }
            }
        }

        private static bool Serializable(Type type, bool engine)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) return true;
            if (typeof(Delegate).IsAssignableFrom(type)) return false;
            if (Inspector.IsSystemType(type)) return false;
            if (type.IsArray) return Serializable(type.GetElementType(), engine);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(type.GetGenericArguments()[0], engine);
            if (type.IsValueType && (engine || IsEngineType(type))) return true;
            return type.IsDefined(typeof(SerializableAttribute), false) || (engine && IsEngineType(type) && !type.IsInterface);
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object uo) return map.TryGetValue(uo, out Object mapped) ? mapped : uo;
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string) return value;
            if (value is Array arr)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list) copy.Add(CopyValue(item, map, depth + 1));
                return copy;
            }
            if (type.IsValueType || depth > 10) return value;
            object clone = Inspector.NewInstance(type);
            CopyFields(value, clone, map);
            return clone;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// An operation counts as done from creation, and progress only jumps from 0 to 1; Unity
        /// reports progress in between and, for a scene load with allowSceneActivation false, holds
        /// at 0.9 with isDone false, but neither priority nor allowSceneActivation is read anywhere
        /// here.
        /// </summary>
        public virtual bool isDone { get; internal set; } = true;
        public float progress { get { return isDone ? 1f : 0f; } }
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;
        internal void Complete() { isDone = true; completed?.Invoke(this); }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal IEnumerator routine;
        internal string methodName;
        internal bool done;
        internal Coroutines.Phase phase;
        internal float resumeAt;
        internal int yieldFrame;
        internal object waitingOn;
    }

    internal static class Coroutines
    {
        public enum Phase { Update, FixedUpdate, EndOfFrame }

        private static readonly List<Coroutine> running = new List<Coroutine>();

        public static void Clear() { running.Clear(); }

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName = null)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            co.stack.Push(routine);
            running.Add(co);
            Advance(co);
            return co;
        }

        private static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, co.owner);
                    Finish(co);
                    return;
                }
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                object y = top.Current;
                co.waitingOn = null;
                co.resumeAt = 0f;
                co.yieldFrame = Time.frameCount;
                co.phase = Phase.Update;
                switch (y)
                {
                    case CustomYieldInstruction custom:
                        co.waitingOn = custom;
                        return;
                    case IEnumerator nested:
                        co.stack.Push(nested);
                        continue;
                    case Coroutine other:
                        co.waitingOn = other;
                        return;
                    case WaitForSeconds wait:
                        co.resumeAt = Time.time + wait.seconds;
                        return;
                    case WaitForEndOfFrame _:
                        co.phase = Phase.EndOfFrame;
                        return;
                    case WaitForFixedUpdate _:
                        co.phase = Phase.FixedUpdate;
                        return;
                    case AsyncOperation op:
                        co.waitingOn = op;
                        return;
                    default:
                        return;
                }
            }
        }

        private static void Finish(Coroutine co)
        {
            co.done = true;
            running.Remove(co);
        }

        private static bool Ready(Coroutine co)
        {
            switch (co.waitingOn)
            {
                case CustomYieldInstruction custom: return !custom.keepWaiting;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
            }
            return Time.time >= co.resumeAt;
        }

        public static void Resume(Phase phase)
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (co.done || co.phase != phase) continue;
                if (phase == Phase.Update && co.yieldFrame >= Time.frameCount) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { Finish(co); continue; }
                if (Ready(co)) Advance(co);
            }
        }

        public static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in running.Where(c => c.owner == owner && c.routine == routine).ToArray()) Finish(co);
        }

        public static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && routine.owner == owner) Finish(routine);
        }

        public static void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine co in running.Where(c => c.owner == owner && c.methodName == methodName).ToArray()) Finish(co);
        }

        public static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in running.Where(c => c.owner == owner).ToArray()) Finish(co);
        }
    }
}
